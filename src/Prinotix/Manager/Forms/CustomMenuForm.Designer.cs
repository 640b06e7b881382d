namespace Prinotix.Manager.Forms {
    partial class CustomMenuForm {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.groupBoxCustomMenu = new Prinotix.Forms.GroupBox();
            this.buttonRemoveIcon = new Prinotix.Forms.Button();
            this.buttonAddIcon = new Prinotix.Forms.Button();
            this.buttonMoveDown = new Prinotix.Forms.Button();
            this.buttonMoveUp = new Prinotix.Forms.Button();
            this.checkBoxDisplayToolbar = new System.Windows.Forms.CheckBox();
            this.textBoxRenameMenu = new Prinotix.Forms.TextBoxWrapper();
            this.buttonRenameMenu = new Prinotix.Forms.Button();
            this.listViewMenus = new System.Windows.Forms.ListView();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.checkBoxIES = new System.Windows.Forms.CheckBox();
            this.checkBoxTextures = new System.Windows.Forms.CheckBox();
            this.checkBoxHDRI = new System.Windows.Forms.CheckBox();
            this.checkBoxMaterials = new System.Windows.Forms.CheckBox();
            this.checkBoxModels = new System.Windows.Forms.CheckBox();
            this.groupBoxUseInCategory = new Prinotix.Forms.GroupBox();
            this.buttonClose = new Prinotix.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBoxToolbar = new Prinotix.Forms.GroupBox();
            this.textBoxSetPath = new Prinotix.Forms.TextBoxWrapper();
            this.buttonSetPath = new Prinotix.Forms.Button();
            this.buttonAddItem = new Prinotix.Forms.Button();
            this.buttonRemoveItem = new Prinotix.Forms.Button();
            this.groupBoxCustomMenu.SuspendLayout();
            this.groupBoxUseInCategory.SuspendLayout();
            this.groupBoxToolbar.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxCustomMenu
            // 
            this.groupBoxCustomMenu.Controls.Add(this.buttonRemoveItem);
            this.groupBoxCustomMenu.Controls.Add(this.buttonAddItem);
            this.groupBoxCustomMenu.Controls.Add(this.textBoxSetPath);
            this.groupBoxCustomMenu.Controls.Add(this.buttonSetPath);
            this.groupBoxCustomMenu.Controls.Add(this.buttonMoveDown);
            this.groupBoxCustomMenu.Controls.Add(this.buttonMoveUp);
            this.groupBoxCustomMenu.Controls.Add(this.textBoxRenameMenu);
            this.groupBoxCustomMenu.Controls.Add(this.buttonRenameMenu);
            this.groupBoxCustomMenu.Controls.Add(this.listViewMenus);
            this.groupBoxCustomMenu.Location = new System.Drawing.Point(8, 6);
            this.groupBoxCustomMenu.Name = "groupBoxCustomMenu";
            this.groupBoxCustomMenu.Size = new System.Drawing.Size(340, 277);
            this.groupBoxCustomMenu.TabIndex = 3;
            this.groupBoxCustomMenu.TabStop = false;
            this.groupBoxCustomMenu.Text = "自定义菜单:";
            // 
            // buttonRemoveIcon
            // 
            this.buttonRemoveIcon.Location = new System.Drawing.Point(234, 15);
            this.buttonRemoveIcon.Name = "buttonRemoveIcon";
            this.buttonRemoveIcon.Size = new System.Drawing.Size(96, 21);
            this.buttonRemoveIcon.TabIndex = 22;
            this.buttonRemoveIcon.Text = "删除图标";
            this.buttonRemoveIcon.Click += new System.EventHandler(this.buttonRemoveIcon_Click);
            // 
            // buttonAddIcon
            // 
            this.buttonAddIcon.Location = new System.Drawing.Point(123, 15);
            this.buttonAddIcon.Name = "buttonAddIcon";
            this.buttonAddIcon.Size = new System.Drawing.Size(105, 21);
            this.buttonAddIcon.TabIndex = 21;
            this.buttonAddIcon.Text = "添加/更改图标";
            this.buttonAddIcon.Click += new System.EventHandler(this.buttonAddIcon_Click);
            // 
            // buttonMoveDown
            // 
            this.buttonMoveDown.Location = new System.Drawing.Point(311, 121);
            this.buttonMoveDown.Name = "buttonMoveDown";
            this.buttonMoveDown.Size = new System.Drawing.Size(20, 65);
            this.buttonMoveDown.TabIndex = 19;
            this.buttonMoveDown.Text = "\u200F\u202C";
            this.buttonMoveDown.Click += new System.EventHandler(this.buttonMoveDown_Click);
            // 
            // buttonMoveUp
            // 
            this.buttonMoveUp.Location = new System.Drawing.Point(311, 19);
            this.buttonMoveUp.Name = "buttonMoveUp";
            this.buttonMoveUp.Size = new System.Drawing.Size(20, 65);
            this.buttonMoveUp.TabIndex = 18;
            this.buttonMoveUp.Text = "\u200F\u202C";
            this.buttonMoveUp.Click += new System.EventHandler(this.buttonMoveUp_Click);
            // 
            // checkBoxDisplayToolbar
            // 
            this.checkBoxDisplayToolbar.AutoSize = true;
            this.checkBoxDisplayToolbar.Location = new System.Drawing.Point(7, 19);
            this.checkBoxDisplayToolbar.Name = "checkBoxDisplayToolbar";
            this.checkBoxDisplayToolbar.Size = new System.Drawing.Size(110, 17);
            this.checkBoxDisplayToolbar.TabIndex = 17;
            this.checkBoxDisplayToolbar.Text = "工具栏上的显示";
            this.checkBoxDisplayToolbar.UseVisualStyleBackColor = false;
            this.checkBoxDisplayToolbar.CheckedChanged += new System.EventHandler(this.checkBoxDisplayToolbar_CheckedChanged);
            // 
            // textBoxRenameMenu
            // 
            this.textBoxRenameMenu.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.textBoxRenameMenu.Location = new System.Drawing.Point(10, 222);
            this.textBoxRenameMenu.Name = "textBoxRenameMenu";
            this.textBoxRenameMenu.Padding = new System.Windows.Forms.Padding(2, 2, 1, 1);
            this.textBoxRenameMenu.Size = new System.Drawing.Size(218, 21);
            this.textBoxRenameMenu.TabIndex = 16;
            // 
            // buttonRenameMenu
            // 
            this.buttonRenameMenu.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonRenameMenu.Location = new System.Drawing.Point(234, 222);
            this.buttonRenameMenu.Name = "buttonRenameMenu";
            this.buttonRenameMenu.Size = new System.Drawing.Size(97, 21);
            this.buttonRenameMenu.TabIndex = 15;
            this.buttonRenameMenu.Text = "重命名菜单";
            this.buttonRenameMenu.Click += new System.EventHandler(this.buttonRenameMenu_Click);
            // 
            // listViewMenus
            // 
            this.listViewMenus.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listViewMenus.FullRowSelect = true;
            this.listViewMenus.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listViewMenus.HideSelection = false;
            this.listViewMenus.Location = new System.Drawing.Point(10, 18);
            this.listViewMenus.MultiSelect = false;
            this.listViewMenus.Name = "listViewMenus";
            this.listViewMenus.ShowItemToolTips = true;
            this.listViewMenus.Size = new System.Drawing.Size(292, 168);
            this.listViewMenus.TabIndex = 9;
            this.listViewMenus.UseCompatibleStateImageBehavior = false;
            this.listViewMenus.View = System.Windows.Forms.View.Details;
            this.listViewMenus.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.listViewMenus_ItemSelectionChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Width = 274;
            // 
            // checkBoxIES
            // 
            this.checkBoxIES.AutoSize = true;
            this.checkBoxIES.Location = new System.Drawing.Point(278, 18);
            this.checkBoxIES.Name = "checkBoxIES";
            this.checkBoxIES.Size = new System.Drawing.Size(43, 17);
            this.checkBoxIES.TabIndex = 8;
            this.checkBoxIES.Text = "IES";
            this.checkBoxIES.UseVisualStyleBackColor = false;
            this.checkBoxIES.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // checkBoxTextures
            // 
            this.checkBoxTextures.AutoSize = true;
            this.checkBoxTextures.Location = new System.Drawing.Point(144, 18);
            this.checkBoxTextures.Name = "checkBoxTextures";
            this.checkBoxTextures.Size = new System.Drawing.Size(67, 17);
            this.checkBoxTextures.TabIndex = 10;
            this.checkBoxTextures.Text = "Textures";
            this.checkBoxTextures.UseVisualStyleBackColor = false;
            this.checkBoxTextures.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // checkBoxHDRI
            // 
            this.checkBoxHDRI.AutoSize = true;
            this.checkBoxHDRI.Location = new System.Drawing.Point(215, 18);
            this.checkBoxHDRI.Name = "checkBoxHDRI";
            this.checkBoxHDRI.Size = new System.Drawing.Size(53, 17);
            this.checkBoxHDRI.TabIndex = 11;
            this.checkBoxHDRI.Text = "HDRI";
            // The asset categories (AssetCategory) hold no HDRI.
            this.checkBoxHDRI.Visible = false;
            this.checkBoxHDRI.UseVisualStyleBackColor = false;
            this.checkBoxHDRI.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // checkBoxMaterials
            // 
            this.checkBoxMaterials.AutoSize = true;
            this.checkBoxMaterials.Location = new System.Drawing.Point(69, 18);
            this.checkBoxMaterials.Name = "checkBoxMaterials";
            this.checkBoxMaterials.Size = new System.Drawing.Size(68, 17);
            this.checkBoxMaterials.TabIndex = 12;
            this.checkBoxMaterials.Text = "Materials";
            this.checkBoxMaterials.UseVisualStyleBackColor = false;
            this.checkBoxMaterials.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // checkBoxModels
            // 
            this.checkBoxModels.AutoSize = true;
            this.checkBoxModels.Location = new System.Drawing.Point(7, 18);
            this.checkBoxModels.Name = "checkBoxModels";
            this.checkBoxModels.Size = new System.Drawing.Size(60, 17);
            this.checkBoxModels.TabIndex = 4;
            this.checkBoxModels.Text = "Models";
            this.checkBoxModels.UseVisualStyleBackColor = false;
            this.checkBoxModels.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // groupBoxUseInCategory
            // 
            this.groupBoxUseInCategory.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.groupBoxUseInCategory.Controls.Add(this.checkBoxIES);
            this.groupBoxUseInCategory.Controls.Add(this.checkBoxTextures);
            this.groupBoxUseInCategory.Controls.Add(this.checkBoxHDRI);
            this.groupBoxUseInCategory.Controls.Add(this.checkBoxMaterials);
            this.groupBoxUseInCategory.Controls.Add(this.checkBoxModels);
            this.groupBoxUseInCategory.Location = new System.Drawing.Point(8, 338);
            this.groupBoxUseInCategory.Name = "groupBoxUseInCategory";
            this.groupBoxUseInCategory.Size = new System.Drawing.Size(340, 40);
            this.groupBoxUseInCategory.TabIndex = 13;
            this.groupBoxUseInCategory.TabStop = false;
            this.groupBoxUseInCategory.Text = "类别使用:";
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonClose.Location = new System.Drawing.Point(242, 384);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(106, 24);
            this.buttonClose.TabIndex = 14;
            this.buttonClose.Text = "关闭";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // groupBoxToolbar
            // 
            this.groupBoxToolbar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.groupBoxToolbar.Controls.Add(this.buttonRemoveIcon);
            this.groupBoxToolbar.Controls.Add(this.buttonAddIcon);
            this.groupBoxToolbar.Controls.Add(this.checkBoxDisplayToolbar);
            this.groupBoxToolbar.Location = new System.Drawing.Point(8, 289);
            this.groupBoxToolbar.Name = "groupBoxToolbar";
            this.groupBoxToolbar.Size = new System.Drawing.Size(340, 43);
            this.groupBoxToolbar.TabIndex = 15;
            this.groupBoxToolbar.TabStop = false;
            this.groupBoxToolbar.Text = "工具栏";
            // 
            // textBoxSetPath
            // 
            this.textBoxSetPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.textBoxSetPath.Enabled = false;
            this.textBoxSetPath.Location = new System.Drawing.Point(10, 250);
            this.textBoxSetPath.Name = "textBoxSetPath";
            this.textBoxSetPath.Padding = new System.Windows.Forms.Padding(2, 2, 1, 1);
            this.textBoxSetPath.ReadOnly = true;
            this.textBoxSetPath.Size = new System.Drawing.Size(218, 21);
            this.textBoxSetPath.TabIndex = 21;
            // 
            // buttonSetPath
            // 
            this.buttonSetPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonSetPath.Enabled = false;
            this.buttonSetPath.Location = new System.Drawing.Point(234, 250);
            this.buttonSetPath.Name = "buttonSetPath";
            this.buttonSetPath.Size = new System.Drawing.Size(97, 21);
            this.buttonSetPath.TabIndex = 20;
            this.buttonSetPath.Text = "路径设置...";
            this.buttonSetPath.Click += new System.EventHandler(this.buttonSetPath_Click);
            // 
            // buttonAddItem
            // 
            this.buttonAddItem.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonAddItem.Location = new System.Drawing.Point(10, 195);
            this.buttonAddItem.Name = "buttonAddItem";
            this.buttonAddItem.Size = new System.Drawing.Size(218, 21);
            this.buttonAddItem.TabIndex = 22;
            this.buttonAddItem.Text = "添加新项目";
            this.buttonAddItem.Click += new System.EventHandler(this.buttonAddItem_Click);
            // 
            // buttonRemoveItem
            // 
            this.buttonRemoveItem.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonRemoveItem.Location = new System.Drawing.Point(234, 195);
            this.buttonRemoveItem.Name = "buttonRemoveItem";
            this.buttonRemoveItem.Size = new System.Drawing.Size(97, 21);
            this.buttonRemoveItem.TabIndex = 23;
            this.buttonRemoveItem.Text = "删除项目";
            this.buttonRemoveItem.Click += new System.EventHandler(this.buttonRemoveItem_Click);
            // 
            // CustomMenuForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(353, 414);
            this.Controls.Add(this.groupBoxToolbar);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.groupBoxUseInCategory);
            this.Controls.Add(this.groupBoxCustomMenu);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CustomMenuForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "管理自定义菜单";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CustomMenuForm_FormClosing);
            this.Load += new System.EventHandler(this.CustomMenu_Load);
            this.groupBoxCustomMenu.ResumeLayout(false);
            this.groupBoxUseInCategory.ResumeLayout(false);
            this.groupBoxUseInCategory.PerformLayout();
            this.groupBoxToolbar.ResumeLayout(false);
            this.groupBoxToolbar.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private Prinotix.Forms.GroupBox groupBoxCustomMenu;
        private System.Windows.Forms.CheckBox checkBoxModels;
        private System.Windows.Forms.CheckBox checkBoxMaterials;
        private System.Windows.Forms.CheckBox checkBoxTextures;
        private System.Windows.Forms.CheckBox checkBoxHDRI;
        private System.Windows.Forms.CheckBox checkBoxIES;
        public System.Windows.Forms.ListView listViewMenus;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private Prinotix.Forms.GroupBox groupBoxUseInCategory;
        private Prinotix.Forms.Button buttonClose;
        private Prinotix.Forms.Button buttonRenameMenu;
        private Prinotix.Forms.TextBoxWrapper textBoxRenameMenu;
        private Prinotix.Forms.Button buttonMoveDown;
        private Prinotix.Forms.Button buttonMoveUp;
        private System.Windows.Forms.CheckBox checkBoxDisplayToolbar;
        private Prinotix.Forms.Button buttonAddIcon;
        private System.Windows.Forms.ToolTip toolTip1;
        private Prinotix.Forms.Button buttonRemoveIcon;
        private Prinotix.Forms.GroupBox groupBoxToolbar;
        private Prinotix.Forms.TextBoxWrapper textBoxSetPath;
        private Prinotix.Forms.Button buttonSetPath;
        private Prinotix.Forms.Button buttonRemoveItem;
        private Prinotix.Forms.Button buttonAddItem;
    }
}
