namespace Prinotix.Manager.ToolStripStatus {
    using System;
    using System.Windows.Forms;
    using Prinotix.Forms;
    partial class StatusDataPanel {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.panelRight = new System.Windows.Forms.Panel();
            this.groupBoxDirectoryData = new Prinotix.Forms.GroupBox();
            this.tableLayoutPanelEx1 = new Prinotix.Forms.TableLayoutPanelEx();
            this.labelItemsNum = new Prinotix.Forms.Label();
            this.labelSelectionSize = new Prinotix.Forms.Label();
            this.labelTotalSize = new Prinotix.Forms.Label();
            this.labelTotSize = new Prinotix.Forms.Label();
            this.labelSelSize = new Prinotix.Forms.Label();
            this.labelItems = new Prinotix.Forms.Label();
            this.groupBoxInformation = new Prinotix.Forms.GroupBox();
            this.layoutPanelDataTop = new Prinotix.Forms.TableLayoutPanelEx();
            this.layoutPanelData3 = new Prinotix.Forms.TableLayoutPanelEx();
            this.labelCameras = new Prinotix.Forms.Label();
            this.labelLights = new Prinotix.Forms.Label();
            this.labelCategories = new Prinotix.Forms.Label();
            this.labelCats = new Prinotix.Forms.Label();
            this.label8 = new Prinotix.Forms.Label();
            this.label7 = new Prinotix.Forms.Label();
            this.layoutPanelData2 = new Prinotix.Forms.TableLayoutPanelEx();
            this.labelFaces = new Prinotix.Forms.Label();
            this.labelVertices = new Prinotix.Forms.Label();
            this.labelObjects = new Prinotix.Forms.Label();
            this.label6 = new Prinotix.Forms.Label();
            this.label5 = new Prinotix.Forms.Label();
            this.label4 = new Prinotix.Forms.Label();
            this.layoutPanelData1 = new Prinotix.Forms.TableLayoutPanelEx();
            this.label3dsMax = new Prinotix.Forms.Label();
            this.labelRenderer = new Prinotix.Forms.Label();
            this.labelModified = new Prinotix.Forms.Label();
            this.label3 = new Prinotix.Forms.Label();
            this.label2 = new Prinotix.Forms.Label();
            this.label1 = new Prinotix.Forms.Label();
            this.panelCommentTextBox = new System.Windows.Forms.Panel();
            this.commentTextBox = new Prinotix.Forms.WrapperRichTextBox();
            this.panelCommentButtons = new System.Windows.Forms.Panel();
            this.StatusTextLine = new Prinotix.Forms.Label();
            this.ProgrammTextLine = new Prinotix.Forms.Label();
            this._toolTip = new Prinotix.Forms.ToolTipAdvanced(this.components);
            this.groupBoxAssetButtons = new Prinotix.Forms.GroupBox();
            this.searchCollectBtn = new Prinotix.Forms.CheckBox();
            this.panelAssetButtons = new System.Windows.Forms.Panel();
            this.btnSaveDescription = new Prinotix.Forms.ToolStripSplitButtonEx();
            this.btnDskSaveAsTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.useTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.btnCancelDescription = new System.Windows.Forms.ToolStripButton();
            this.toolStripSaveButtons = new Prinotix.Forms.ToolStripEx();
            this.panelRight.SuspendLayout();
            this.groupBoxDirectoryData.SuspendLayout();
            this.tableLayoutPanelEx1.SuspendLayout();
            this.groupBoxInformation.SuspendLayout();
            this.layoutPanelDataTop.SuspendLayout();
            this.layoutPanelData3.SuspendLayout();
            this.layoutPanelData2.SuspendLayout();
            this.layoutPanelData1.SuspendLayout();
            this.panelCommentTextBox.SuspendLayout();
            this.panelCommentButtons.SuspendLayout();
            this.StatusTextLine.SuspendLayout();
            this.groupBoxAssetButtons.SuspendLayout();
            this.panelAssetButtons.SuspendLayout();
            this.toolStripSaveButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelRight
            // 
            this.panelRight.Controls.Add(this.groupBoxDirectoryData);
            this.panelRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelRight.Location = new System.Drawing.Point(941, 0);
            this.panelRight.Name = "panelRight";
            this.panelRight.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.panelRight.Size = new System.Drawing.Size(140, 90);
            this.panelRight.TabIndex = 3;
            // 
            // groupBoxDirectoryData
            // 
            this.groupBoxDirectoryData.Controls.Add(this.tableLayoutPanelEx1);
            this.groupBoxDirectoryData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxDirectoryData.Location = new System.Drawing.Point(5, 0);
            this.groupBoxDirectoryData.Name = "groupBoxDirectoryData";
            this.groupBoxDirectoryData.Size = new System.Drawing.Size(135, 90);
            this.groupBoxDirectoryData.TabIndex = 6;
            this.groupBoxDirectoryData.TabStop = false;
            // 
            // tableLayoutPanelEx1
            // 
            this.tableLayoutPanelEx1.ColumnCount = 2;
            this.tableLayoutPanelEx1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelEx1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelEx1.Controls.Add(this.labelItemsNum, 1, 0);
            this.tableLayoutPanelEx1.Controls.Add(this.labelSelectionSize, 1, 1);
            this.tableLayoutPanelEx1.Controls.Add(this.labelTotalSize, 1, 2);
            this.tableLayoutPanelEx1.Controls.Add(this.labelTotSize, 0, 2);
            this.tableLayoutPanelEx1.Controls.Add(this.labelSelSize, 0, 1);
            this.tableLayoutPanelEx1.Controls.Add(this.labelItems, 0, 0);
            this.tableLayoutPanelEx1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelEx1.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanelEx1.Margin = new System.Windows.Forms.Padding(1);
            this.tableLayoutPanelEx1.Name = "tableLayoutPanelEx1";
            this.tableLayoutPanelEx1.RowCount = 3;
            this.tableLayoutPanelEx1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanelEx1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanelEx1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanelEx1.Size = new System.Drawing.Size(129, 71);
            this.tableLayoutPanelEx1.TabIndex = 4;
            // 
            // labelItemsNum
            // 
            this.labelItemsNum.AutoSize = true;
            this.labelItemsNum.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelItemsNum.Location = new System.Drawing.Point(54, 0);
            this.labelItemsNum.Margin = new System.Windows.Forms.Padding(0);
            this.labelItemsNum.Name = "labelItemsNum";
            this.labelItemsNum.Size = new System.Drawing.Size(75, 23);
            this.labelItemsNum.TabIndex = 5;
            this.labelItemsNum.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelSelectionSize
            // 
            this.labelSelectionSize.AutoSize = true;
            this.labelSelectionSize.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelSelectionSize.Location = new System.Drawing.Point(54, 23);
            this.labelSelectionSize.Margin = new System.Windows.Forms.Padding(0);
            this.labelSelectionSize.Name = "labelSelectionSize";
            this.labelSelectionSize.Size = new System.Drawing.Size(75, 23);
            this.labelSelectionSize.TabIndex = 4;
            this.labelSelectionSize.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelTotalSize
            // 
            this.labelTotalSize.AutoSize = true;
            this.labelTotalSize.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelTotalSize.Location = new System.Drawing.Point(54, 46);
            this.labelTotalSize.Margin = new System.Windows.Forms.Padding(0);
            this.labelTotalSize.Name = "labelTotalSize";
            this.labelTotalSize.Size = new System.Drawing.Size(75, 25);
            this.labelTotalSize.TabIndex = 3;
            this.labelTotalSize.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelTotSize
            // 
            this.labelTotSize.AutoSize = true;
            this.labelTotSize.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelTotSize.Enabled = false;
            this.labelTotSize.Location = new System.Drawing.Point(0, 46);
            this.labelTotSize.Margin = new System.Windows.Forms.Padding(0);
            this.labelTotSize.Name = "labelTotSize";
            this.labelTotSize.Size = new System.Drawing.Size(54, 25);
            this.labelTotSize.TabIndex = 2;
            this.labelTotSize.Text = "Total:";
            this.labelTotSize.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelSelSize
            // 
            this.labelSelSize.AutoSize = true;
            this.labelSelSize.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelSelSize.Enabled = false;
            this.labelSelSize.Location = new System.Drawing.Point(0, 23);
            this.labelSelSize.Margin = new System.Windows.Forms.Padding(0);
            this.labelSelSize.Name = "labelSelSize";
            this.labelSelSize.Size = new System.Drawing.Size(54, 23);
            this.labelSelSize.TabIndex = 1;
            this.labelSelSize.Text = "Selection:";
            this.labelSelSize.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelItems
            // 
            this.labelItems.AutoSize = true;
            this.labelItems.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelItems.Enabled = false;
            this.labelItems.Location = new System.Drawing.Point(0, 0);
            this.labelItems.Margin = new System.Windows.Forms.Padding(0);
            this.labelItems.Name = "labelItems";
            this.labelItems.Size = new System.Drawing.Size(54, 23);
            this.labelItems.TabIndex = 0;
            this.labelItems.Text = "Items:";
            this.labelItems.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // groupBoxInformation
            // 
            this.groupBoxInformation.Controls.Add(this.layoutPanelDataTop);
            this.groupBoxInformation.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupBoxInformation.Location = new System.Drawing.Point(109, 0);
            this.groupBoxInformation.Name = "groupBoxInformation";
            this.groupBoxInformation.Size = new System.Drawing.Size(832, 90);
            this.groupBoxInformation.TabIndex = 3;
            this.groupBoxInformation.TabStop = false;
            this.groupBoxInformation.Text = "Information:";
            // 
            // layoutPanelDataTop
            // 
            this.layoutPanelDataTop.AutoSize = true;
            this.layoutPanelDataTop.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.layoutPanelDataTop.ColumnCount = 4;
            this.layoutPanelDataTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutPanelDataTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutPanelDataTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 45F));
            this.layoutPanelDataTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 55F));
            this.layoutPanelDataTop.Controls.Add(this.layoutPanelData3, 0, 0);
            this.layoutPanelDataTop.Controls.Add(this.layoutPanelData2, 0, 0);
            this.layoutPanelDataTop.Controls.Add(this.layoutPanelData1, 0, 0);
            this.layoutPanelDataTop.Controls.Add(this.panelCommentTextBox, 3, 0);
            this.layoutPanelDataTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutPanelDataTop.Location = new System.Drawing.Point(3, 16);
            this.layoutPanelDataTop.Name = "layoutPanelDataTop";
            this.layoutPanelDataTop.RowCount = 1;
            this.layoutPanelDataTop.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutPanelDataTop.Size = new System.Drawing.Size(826, 71);
            this.layoutPanelDataTop.TabIndex = 2;
            // 
            // layoutPanelData3
            // 
            this.layoutPanelData3.AutoSize = true;
            this.layoutPanelData3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.layoutPanelData3.ColumnCount = 2;
            this.layoutPanelData3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutPanelData3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutPanelData3.Controls.Add(this.labelCameras, 1, 0);
            this.layoutPanelData3.Controls.Add(this.labelLights, 1, 1);
            this.layoutPanelData3.Controls.Add(this.labelCategories, 1, 2);
            this.layoutPanelData3.Controls.Add(this.labelCats, 0, 2);
            this.layoutPanelData3.Controls.Add(this.label8, 0, 1);
            this.layoutPanelData3.Controls.Add(this.label7, 0, 0);
            this.layoutPanelData3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutPanelData3.Location = new System.Drawing.Point(285, 1);
            this.layoutPanelData3.Margin = new System.Windows.Forms.Padding(1);
            this.layoutPanelData3.Name = "layoutPanelData3";
            this.layoutPanelData3.RowCount = 3;
            this.layoutPanelData3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.3333F));
            this.layoutPanelData3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.3333F));
            this.layoutPanelData3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.3333F));
            this.layoutPanelData3.Size = new System.Drawing.Size(241, 69);
            this.layoutPanelData3.TabIndex = 3;
            // 
            // labelCameras
            // 
            this.labelCameras.AutoSize = true;
            this.labelCameras.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelCameras.Location = new System.Drawing.Point(51, 0);
            this.labelCameras.Margin = new System.Windows.Forms.Padding(0);
            this.labelCameras.MinimumSize = new System.Drawing.Size(5, 0);
            this.labelCameras.Name = "labelCameras";
            this.labelCameras.Size = new System.Drawing.Size(216, 23);
            this.labelCameras.TabIndex = 5;
            this.labelCameras.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelLights
            // 
            this.labelLights.AutoSize = true;
            this.labelLights.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelLights.Location = new System.Drawing.Point(51, 23);
            this.labelLights.Margin = new System.Windows.Forms.Padding(0);
            this.labelLights.MinimumSize = new System.Drawing.Size(5, 0);
            this.labelLights.Name = "labelLights";
            this.labelLights.Size = new System.Drawing.Size(216, 23);
            this.labelLights.TabIndex = 4;
            this.labelLights.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelCategories
            // 
            this.labelCategories.AutoEllipsis = true;
            this.labelCategories.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelCategories.Location = new System.Drawing.Point(51, 46);
            this.labelCategories.Margin = new System.Windows.Forms.Padding(0);
            this.labelCategories.Name = "labelCategories";
            this.labelCategories.Size = new System.Drawing.Size(216, 23);
            this.labelCategories.TabIndex = 3;
            this.labelCategories.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelCats
            // 
            this.labelCats.AutoSize = true;
            this.labelCats.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelCats.Enabled = false;
            this.labelCats.Location = new System.Drawing.Point(0, 46);
            this.labelCats.Margin = new System.Windows.Forms.Padding(0);
            this.labelCats.Name = "labelCats";
            this.labelCats.Size = new System.Drawing.Size(51, 23);
            this.labelCats.TabIndex = 2;
            this.labelCats.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label8.Enabled = false;
            this.label8.Location = new System.Drawing.Point(0, 23);
            this.label8.Margin = new System.Windows.Forms.Padding(0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(51, 23);
            this.label8.TabIndex = 1;
            this.label8.Text = "Lights:";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Cursor = System.Windows.Forms.Cursors.Default;
            this.label7.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label7.Enabled = false;
            this.label7.Location = new System.Drawing.Point(0, 0);
            this.label7.Margin = new System.Windows.Forms.Padding(0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(51, 23);
            this.label7.TabIndex = 0;
            this.label7.Text = "Cameras:";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // layoutPanelData2
            // 
            this.layoutPanelData2.AutoSize = true;
            this.layoutPanelData2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.layoutPanelData2.ColumnCount = 2;
            this.layoutPanelData2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutPanelData2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutPanelData2.Controls.Add(this.labelFaces, 1, 0);
            this.layoutPanelData2.Controls.Add(this.labelVertices, 1, 1);
            this.layoutPanelData2.Controls.Add(this.labelObjects, 1, 2);
            this.layoutPanelData2.Controls.Add(this.label6, 0, 2);
            this.layoutPanelData2.Controls.Add(this.label5, 0, 1);
            this.layoutPanelData2.Controls.Add(this.label4, 0, 0);
            this.layoutPanelData2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutPanelData2.Location = new System.Drawing.Point(139, 1);
            this.layoutPanelData2.Margin = new System.Windows.Forms.Padding(1);
            this.layoutPanelData2.Name = "layoutPanelData2";
            this.layoutPanelData2.RowCount = 3;
            this.layoutPanelData2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.3333F));
            this.layoutPanelData2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.3333F));
            this.layoutPanelData2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.3333F));
            this.layoutPanelData2.Size = new System.Drawing.Size(144, 69);
            this.layoutPanelData2.TabIndex = 2;
            // 
            // labelFaces
            // 
            this.labelFaces.AutoSize = true;
            this.labelFaces.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelFaces.Location = new System.Drawing.Point(48, 0);
            this.labelFaces.Margin = new System.Windows.Forms.Padding(0);
            this.labelFaces.MinimumSize = new System.Drawing.Size(96, 14);
            this.labelFaces.Name = "labelFaces";
            this.labelFaces.Size = new System.Drawing.Size(96, 23);
            this.labelFaces.TabIndex = 0;
            this.labelFaces.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelVertices
            // 
            this.labelVertices.AutoEllipsis = true;
            this.labelVertices.AutoSize = true;
            this.labelVertices.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelVertices.Location = new System.Drawing.Point(48, 23);
            this.labelVertices.Margin = new System.Windows.Forms.Padding(0);
            this.labelVertices.MinimumSize = new System.Drawing.Size(15, 0);
            this.labelVertices.Name = "labelVertices";
            this.labelVertices.Size = new System.Drawing.Size(96, 23);
            this.labelVertices.TabIndex = 4;
            this.labelVertices.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelObjects
            // 
            this.labelObjects.AutoEllipsis = true;
            this.labelObjects.AutoSize = true;
            this.labelObjects.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelObjects.Location = new System.Drawing.Point(48, 46);
            this.labelObjects.Margin = new System.Windows.Forms.Padding(0);
            this.labelObjects.MinimumSize = new System.Drawing.Size(15, 0);
            this.labelObjects.Name = "labelObjects";
            this.labelObjects.Size = new System.Drawing.Size(96, 23);
            this.labelObjects.TabIndex = 3;
            this.labelObjects.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label6
            // 
            this.label6.AutoEllipsis = true;
            this.label6.AutoSize = true;
            this.label6.Cursor = System.Windows.Forms.Cursors.Default;
            this.label6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label6.Enabled = false;
            this.label6.Location = new System.Drawing.Point(0, 46);
            this.label6.Margin = new System.Windows.Forms.Padding(0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(48, 23);
            this.label6.TabIndex = 2;
            this.label6.Text = "Objects:";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label5.Enabled = false;
            this.label5.Location = new System.Drawing.Point(0, 23);
            this.label5.Margin = new System.Windows.Forms.Padding(0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(48, 23);
            this.label5.TabIndex = 1;
            this.label5.Text = "Vertices:";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label4.Enabled = false;
            this.label4.Location = new System.Drawing.Point(0, 0);
            this.label4.Margin = new System.Windows.Forms.Padding(0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(48, 23);
            this.label4.TabIndex = 0;
            this.label4.Text = "Faces:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // layoutPanelData1
            // 
            this.layoutPanelData1.AutoSize = true;
            this.layoutPanelData1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.layoutPanelData1.ColumnCount = 2;
            this.layoutPanelData1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutPanelData1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutPanelData1.Controls.Add(this.label3dsMax, 1, 0);
            this.layoutPanelData1.Controls.Add(this.labelRenderer, 1, 1);
            this.layoutPanelData1.Controls.Add(this.labelModified, 1, 2);
            this.layoutPanelData1.Controls.Add(this.label3, 0, 2);
            this.layoutPanelData1.Controls.Add(this.label2, 0, 1);
            this.layoutPanelData1.Controls.Add(this.label1, 0, 0);
            this.layoutPanelData1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutPanelData1.Location = new System.Drawing.Point(1, 1);
            this.layoutPanelData1.Margin = new System.Windows.Forms.Padding(1);
            this.layoutPanelData1.Name = "layoutPanelData1";
            this.layoutPanelData1.RowCount = 3;
            this.layoutPanelData1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.3333F));
            this.layoutPanelData1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.3333F));
            this.layoutPanelData1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.3333F));
            this.layoutPanelData1.Size = new System.Drawing.Size(136, 69);
            this.layoutPanelData1.TabIndex = 1;
            // 
            // label3dsMax
            // 
            this.label3dsMax.AutoEllipsis = true;
            this.label3dsMax.AutoSize = true;
            this.label3dsMax.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label3dsMax.Location = new System.Drawing.Point(54, 0);
            this.label3dsMax.Margin = new System.Windows.Forms.Padding(0);
            this.label3dsMax.MinimumSize = new System.Drawing.Size(82, 14);
            this.label3dsMax.Name = "label3dsMax";
            this.label3dsMax.Size = new System.Drawing.Size(82, 23);
            this.label3dsMax.TabIndex = 5;
            this.label3dsMax.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelRenderer
            // 
            this.labelRenderer.AutoEllipsis = true;
            this.labelRenderer.AutoSize = true;
            this.labelRenderer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelRenderer.Location = new System.Drawing.Point(54, 23);
            this.labelRenderer.Margin = new System.Windows.Forms.Padding(0);
            this.labelRenderer.MinimumSize = new System.Drawing.Size(15, 0);
            this.labelRenderer.Name = "labelRenderer";
            this.labelRenderer.Size = new System.Drawing.Size(82, 23);
            this.labelRenderer.TabIndex = 4;
            this.labelRenderer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelModified
            // 
            this.labelModified.AutoEllipsis = true;
            this.labelModified.AutoSize = true;
            this.labelModified.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelModified.Location = new System.Drawing.Point(54, 46);
            this.labelModified.Margin = new System.Windows.Forms.Padding(0);
            this.labelModified.MinimumSize = new System.Drawing.Size(15, 0);
            this.labelModified.Name = "labelModified";
            this.labelModified.Size = new System.Drawing.Size(82, 23);
            this.labelModified.TabIndex = 3;
            this.labelModified.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label3.Enabled = false;
            this.label3.Location = new System.Drawing.Point(0, 46);
            this.label3.Margin = new System.Windows.Forms.Padding(0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(54, 23);
            this.label3.TabIndex = 2;
            this.label3.Text = "Modified:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label2.Enabled = false;
            this.label2.Location = new System.Drawing.Point(0, 23);
            this.label2.Margin = new System.Windows.Forms.Padding(0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(54, 23);
            this.label2.TabIndex = 1;
            this.label2.Text = "Renderer:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Enabled = false;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Margin = new System.Windows.Forms.Padding(0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(54, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "3ds Max:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // panelCommentTextBox
            // 
            this.panelCommentTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelCommentTextBox.Controls.Add(this.commentTextBox);
            this.panelCommentTextBox.Controls.Add(this.panelCommentButtons);
            this.panelCommentTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelCommentTextBox.Location = new System.Drawing.Point(530, 3);
            this.panelCommentTextBox.MinimumSize = new System.Drawing.Size(75, 2);
            this.panelCommentTextBox.Name = "panelCommentTextBox";
            this.panelCommentTextBox.Size = new System.Drawing.Size(293, 65);
            this.panelCommentTextBox.TabIndex = 4;
            // 
            // commentTextBox
            // 
            this.commentTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.commentTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.commentTextBox.Location = new System.Drawing.Point(0, 0);
            this.commentTextBox.MinimumSize = new System.Drawing.Size(20, 18);
            this.commentTextBox.Name = "commentTextBox";
            this.commentTextBox.ReadOnly = true;
            this.commentTextBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
            this.commentTextBox.Size = new System.Drawing.Size(235, 63);
            this.commentTextBox.TabIndex = 5;
            this.commentTextBox.Text = "Comments";
            // 
            // panelCommentButtons
            // 
            this.panelCommentButtons.Controls.Add(this.toolStripSaveButtons);
            this.panelCommentButtons.Cursor = System.Windows.Forms.Cursors.Default;
            this.panelCommentButtons.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelCommentButtons.Location = new System.Drawing.Point(235, 0);
            this.panelCommentButtons.Margin = new System.Windows.Forms.Padding(0);
            this.panelCommentButtons.Name = "panelCommentButtons";
            this.panelCommentButtons.Size = new System.Drawing.Size(56, 63);
            this.panelCommentButtons.TabIndex = 6;
            // 
            // StatusTextLine
            // 
            this.StatusTextLine.AutoEllipsis = true;
            this.StatusTextLine.Controls.Add(this.ProgrammTextLine);
            this.StatusTextLine.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.StatusTextLine.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.StatusTextLine.Location = new System.Drawing.Point(0, 90);
            this.StatusTextLine.Margin = new System.Windows.Forms.Padding(0);
            this.StatusTextLine.Name = "StatusTextLine";
            this.StatusTextLine.Size = new System.Drawing.Size(1081, 16);
            this.StatusTextLine.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.StatusTextLine.UnderlineOffset = 1;
            this.StatusTextLine.UnderlineStartIndex = 0;
            // 
            // ProgrammTextLine
            // 
            this.ProgrammTextLine.AutoEllipsis = true;
            this.ProgrammTextLine.AutoSize = true;
            this.ProgrammTextLine.Dock = System.Windows.Forms.DockStyle.Right;
            this.ProgrammTextLine.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.ProgrammTextLine.Location = new System.Drawing.Point(1081, 0);
            this.ProgrammTextLine.Margin = new System.Windows.Forms.Padding(0);
            this.ProgrammTextLine.Name = "ProgrammTextLine";
            this.ProgrammTextLine.Size = new System.Drawing.Size(0, 16);
            this.ProgrammTextLine.TabIndex = 3;
            this.ProgrammTextLine.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // _toolTip
            // 
            this._toolTip.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this._toolTip.ForeColor = System.Drawing.SystemColors.ControlText;
            this._toolTip.OwnerDraw = true;
            // 
            // groupBoxAssetButtons
            // 
            this.groupBoxAssetButtons.Controls.Add(this.searchCollectBtn);
            this.groupBoxAssetButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxAssetButtons.Location = new System.Drawing.Point(0, 0);
            this.groupBoxAssetButtons.Name = "groupBoxAssetButtons";
            this.groupBoxAssetButtons.Padding = new System.Windows.Forms.Padding(4);
            this.groupBoxAssetButtons.Size = new System.Drawing.Size(104, 90);
            this.groupBoxAssetButtons.TabIndex = 0;
            this.groupBoxAssetButtons.TabStop = false;
            // 
            // searchCollectBtn
            // 
            this.searchCollectBtn.Appearance = System.Windows.Forms.Appearance.Button;
            this.searchCollectBtn.AutoCheck = false;
            this.searchCollectBtn.Dock = System.Windows.Forms.DockStyle.Fill;
            this.searchCollectBtn.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.searchCollectBtn.Location = new System.Drawing.Point(4, 17);
            this.searchCollectBtn.Name = "searchCollectBtn";
            this.searchCollectBtn.Size = new System.Drawing.Size(96, 69);
            this.searchCollectBtn.TabIndex = 4;
            this.searchCollectBtn.Text = "Search&Collect";
            this.searchCollectBtn.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.searchCollectBtn.UseMnemonic = false;
            this.searchCollectBtn.UseVisualStyleBackColor = true;
            // 
            // panelAssetButtons
            // 
            this.panelAssetButtons.Controls.Add(this.groupBoxAssetButtons);
            this.panelAssetButtons.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelAssetButtons.Location = new System.Drawing.Point(0, 0);
            this.panelAssetButtons.Name = "panelAssetButtons";
            this.panelAssetButtons.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
            this.panelAssetButtons.Size = new System.Drawing.Size(109, 90);
            this.panelAssetButtons.TabIndex = 5;
            // 
            // btnSaveDescription
            // 
            this.btnSaveDescription.AdditionalArrowMode = false;
            this.btnSaveDescription.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnSaveDescription.AutoToolTip = false;
            this.btnSaveDescription.BackColor = System.Drawing.SystemColors.Control;
            this.btnSaveDescription.CloseByItemClick = true;
            this.btnSaveDescription.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnSaveDescription.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnDskSaveAsTemplate,
            this.useTemplate});
            this.btnSaveDescription.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnSaveDescription.Name = "btnSaveDescription";
            this.btnSaveDescription.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.btnSaveDescription.Padding = new System.Windows.Forms.Padding(5, 0, 0, 2);
            this.btnSaveDescription.Size = new System.Drawing.Size(51, 17);
            this.btnSaveDescription.Text = "Save";
            this.btnSaveDescription.DropDownOpening += new System.EventHandler(this.btnSaveDescription_DropDownOpening);
            // 
            // btnDskSaveAsTemplate
            // 
            this.btnDskSaveAsTemplate.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnDskSaveAsTemplate.Name = "btnDskSaveAsTemplate";
            this.btnDskSaveAsTemplate.ShowShortcutKeys = false;
            this.btnDskSaveAsTemplate.Size = new System.Drawing.Size(180, 22);
            this.btnDskSaveAsTemplate.Text = "Save as template";
            this.btnDskSaveAsTemplate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // useTemplate
            // 
            this.useTemplate.CheckOnClick = true;
            this.useTemplate.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.useTemplate.Name = "useTemplate";
            this.useTemplate.ShowShortcutKeys = false;
            this.useTemplate.Size = new System.Drawing.Size(180, 22);
            this.useTemplate.Text = "Use template";
            this.useTemplate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnCancelDescription
            // 
            this.btnCancelDescription.AutoToolTip = false;
            this.btnCancelDescription.Name = "btnCancelDescription";
            this.btnCancelDescription.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.btnCancelDescription.Size = new System.Drawing.Size(45, 17);
            this.btnCancelDescription.Text = "Cancel";
            // 
            // toolStripSaveButtons
            // 
            this.toolStripSaveButtons.BackColor = System.Drawing.SystemColors.Control;
            this.toolStripSaveButtons.CanOverflow = false;
            this.toolStripSaveButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripSaveButtons.Enabled = false;
            this.toolStripSaveButtons.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.toolStripSaveButtons.ForeColor = System.Drawing.SystemColors.ControlText;
            this.toolStripSaveButtons.GripMargin = new System.Windows.Forms.Padding(0);
            this.toolStripSaveButtons.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripSaveButtons.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSaveDescription,
            this.btnCancelDescription});
            this.toolStripSaveButtons.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Table;
            this.toolStripSaveButtons.Location = new System.Drawing.Point(0, 0);
            this.toolStripSaveButtons.MaximumSize = new System.Drawing.Size(200, 40);
            this.toolStripSaveButtons.MinimumSize = new System.Drawing.Size(100, 20);
            this.toolStripSaveButtons.Name = "toolStripSaveButtons";
            this.toolStripSaveButtons.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStripSaveButtons.Size = new System.Drawing.Size(100, 40);
            this.toolStripSaveButtons.TabIndex = 4;
            // 
            // StatusDataPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.groupBoxInformation);
            this.Controls.Add(this.panelAssetButtons);
            this.Controls.Add(this.panelRight);
            this.Controls.Add(this.StatusTextLine);
            this.Name = "StatusDataPanel";
            this.Size = new System.Drawing.Size(1081, 106);
            this.panelRight.ResumeLayout(false);
            this.groupBoxDirectoryData.ResumeLayout(false);
            this.tableLayoutPanelEx1.ResumeLayout(false);
            this.tableLayoutPanelEx1.PerformLayout();
            this.groupBoxInformation.ResumeLayout(false);
            this.groupBoxInformation.PerformLayout();
            this.layoutPanelDataTop.ResumeLayout(false);
            this.layoutPanelDataTop.PerformLayout();
            this.layoutPanelData3.ResumeLayout(false);
            this.layoutPanelData3.PerformLayout();
            this.layoutPanelData2.ResumeLayout(false);
            this.layoutPanelData2.PerformLayout();
            this.layoutPanelData1.ResumeLayout(false);
            this.layoutPanelData1.PerformLayout();
            this.panelCommentTextBox.ResumeLayout(false);
            this.panelCommentButtons.ResumeLayout(false);
            this.panelCommentButtons.PerformLayout();
            this.StatusTextLine.ResumeLayout(false);
            this.StatusTextLine.PerformLayout();
            this.groupBoxAssetButtons.ResumeLayout(false);
            this.panelAssetButtons.ResumeLayout(false);
            this.toolStripSaveButtons.ResumeLayout(false);
            this.toolStripSaveButtons.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
