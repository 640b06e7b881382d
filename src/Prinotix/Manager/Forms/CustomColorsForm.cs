/*
 * A dialog for editing a palette of named colours shown in a ColorGridControl. Callers load it
 * with SetColors and, optionally, SetDefaultColors and HideNames, show it, and then read the
 * edited entries back through GetColors. The buttons under the grid pass every edit to the grid,
 * which acts on its selected cell. The name box is kept in step with that selection through
 * SelectedCellChanged. OK and Cancel only set DialogResult and close the form, so the results live
 * in the grid, not in _colorsData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Manager.Forms
{
    public class CustomColorsForm : MetroForm
    {
        /// <summary>
        /// Holds the list last passed to SetColors. Nothing in this form reads it back; GetColors
        /// asks the grid instead.
        /// </summary>
        private System.Collections.Generic.List<ColorGridControl.ColorData> _colorsData;

        /// <summary>
        /// Null until SetDefaultColors is called. buttonReset_Click reloads the grid from this
        /// list.
        /// </summary>
        private System.Collections.Generic.List<ColorGridControl.ColorData> _colorsDataDefault;

        /// <summary>
        /// Only the Reset handler uses this count.
        /// </summary>
        private int _numColumns = 5;

        private System.ComponentModel.IContainer components;

        private ColorGridControl _grid;

        private Prinotix.Forms.TextBoxEx _txtName;

        private Prinotix.Forms.Button _btnAdd;

        private Prinotix.Forms.Button _btnRemove;

        private Prinotix.Forms.Button _btnSetName;

        private Prinotix.Forms.Button _btnSetColor;
        private Prinotix.Forms.Button buttonReset;

        public CustomColorsForm()
        {
            this.InitializeComponent();
            this.ApplyLocalization();
            // ApplyLocalization runs first so the designer still shows localized text; nothing
            // below it may run at design time.
            if (base.DesignMode || Prinotix.Forms.CustomControls.IsInDesignMode())
            {
                return;
            }
            this._btnAdd.Click += (object s, System.EventArgs e) =>
            {
                this._grid.AddColor();
                // The name box follows the newly added entry, and a null name shows as empty text.
                this._txtName.Text = (this._grid.GetName() ?? string.Empty);
            };
            this._btnRemove.Click += (object s, System.EventArgs e) =>
            {
                this._grid.RemoveColor();
            };
            this._btnSetName.Click += (object s, System.EventArgs e) =>
            {
                // Trimmed "Default" is reserved, and the check short-circuits so the grid is never
                // renamed to it. A false SetName means the name is already taken, so both cases
                // show the same unique-name warning.
                if (this._txtName.Text.Trim() == "Default" || !this._grid.SetName(this._txtName.Text.Trim()))
                {
                    MessageBox.Show(Prinotix.Manager.Localization.Properties.Resources.CustomColors_NameMustBeUnique, Prinotix.Manager.Localization.Properties.Resources.Common_Warning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            };
            this._btnSetColor.Click += (object s, System.EventArgs e) =>
            {
                // A null colour means no cell is selected, so there is nothing to edit.
                System.Nullable<Color> color = this._grid.GetColor();
                if (!color.HasValue)
                {
                    return;
                }
                using (ColorDialog colorDialog = new ColorDialog())
                {
                    colorDialog.Color = color.Value;
                    colorDialog.FullOpen = true;
                    if (colorDialog.ShowDialog(this) == DialogResult.OK)
                    {
                        this._grid.SetColor(colorDialog.Color);
                    }
                }
            };
            // Keeps the name box matched to whichever cell is selected, so Rename always edits the
            // selected entry's name.
            this._grid.SelectedCellChanged += (object s, System.EventArgs e) =>
            {
                this._txtName.Text = (this._grid.GetName() ?? string.Empty);
            };
            // Reset stays hidden until SetDefaultColors supplies a non-empty palette.
            this.buttonReset.Visible = false;
            // The result starts as OK, and only the Cancel handler sets it to Cancel.
            this.DialogResult = DialogResult.OK;
            ColorTheme.SetColor(this, false);
        }

        /// <summary>
        /// Replaces the literal designer texts with resource strings. It touches the controls, so
        /// it must run after InitializeComponent.
        /// </summary>
        private void ApplyLocalization()
        {
            Text = Prinotix.Manager.Localization.Properties.Resources.CustomColors_Title;
            buttonReset.Text = Prinotix.Manager.Localization.Properties.Resources.Forms_ResetToDefault;
            buttonCancel.Text = Prinotix.Manager.Localization.Properties.Resources.Common_Cancel;
            buttonClose.Text = Prinotix.Manager.Localization.Properties.Resources.Common_OK;
            _txtName.Placeholder = Prinotix.Manager.Localization.Properties.Resources.CustomColors_NamePlaceholder;
            _btnAdd.Text = Prinotix.Manager.Localization.Properties.Resources.Common_Add;
            _btnRemove.Text = Prinotix.Manager.Localization.Properties.Resources.Common_Remove;
            _btnSetName.Text = Prinotix.Manager.Localization.Properties.Resources.CustomColors_Rename;
            _btnSetColor.Text = Prinotix.Manager.Localization.Properties.Resources.CustomColors_EditColor;
        }

        /// <summary>
        /// This reads the grid's current entries, so it includes edits made in the dialog.
        /// </summary>
        public System.Collections.Generic.List<ColorGridControl.ColorData> GetColors()
        {
            return this._grid.GetColors();
        }

        /// <summary>
        /// The grid takes the list together with its column count, so callers must pass both.
        /// </summary>
        public void SetColors(System.Collections.Generic.List<ColorGridControl.ColorData> colors, int numColumns)
        {
            // Saves the list before handing it to the grid along with the column count.
            this._colorsData = colors;
            this._grid.SetColors(this._colorsData, numColumns);
        }

        public void SetDefaultColors(System.Collections.Generic.List<ColorGridControl.ColorData> colors)
        {
            this._colorsDataDefault = colors;
            // Null or empty defaults keep Reset hidden, because there would be nothing to restore.
            this.buttonReset.Visible = (this._colorsDataDefault != null && this._colorsDataDefault.Count > 0);
        }

        /// <summary>
        /// This hides the rename controls along with the names inside the grid.
        /// </summary>
        public void HideNames()
        {
            this._txtName.Hide();
            this._btnSetName.Hide();
            this._grid.HideNames();
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            // DialogResult is set before Close so that ShowDialog returns Cancel to the caller.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void buttonClose_Click(object sender, System.EventArgs e)
        {
            // This sets OK again, because the same result was already set in the constructor.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void buttonReset_Click(object sender, System.EventArgs e)
        {
            // This uses the fixed _numColumns (5), not the column count last passed to SetColors.
            this.SetColors(this._colorsDataDefault, this._numColumns);
        }

        protected override void Dispose(bool disposing)
        {
            // The container is only disposed when disposing is true and it was actually created.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// These two are wired to buttonCancel_Click and buttonClose_Click in InitializeComponent.
        /// </summary>
        private Prinotix.Forms.Button buttonCancel;
        private Prinotix.Forms.Button buttonClose;
        private FlowLayoutPanel top;

        /// <summary>
        /// Three panels stack here. panel1, with Reset, Cancel and OK, docks to the bottom. The top
        /// flow panel with the edit controls docks above it, and panel2 fills the rest with the
        /// grid. Because the flow runs right to left, the first control added, Rename, sits at the
        /// far right, with the name box to its left. The other buttons wrap to a second row, with
        /// Edit Color rightmost. Each SetChildIndex call to 0 pushes the earlier controls back,
        /// leaving panel2 in front. Its Fill dock therefore takes whatever space remains after the
        /// bottom-docked panels.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonReset = new Prinotix.Forms.Button();
            this.buttonCancel = new Prinotix.Forms.Button();
            this.buttonClose = new Prinotix.Forms.Button();
            this._grid = new ColorGridControl();
            this._txtName = new Prinotix.Forms.TextBoxEx();
            this._btnAdd = new Prinotix.Forms.Button();
            this._btnRemove = new Prinotix.Forms.Button();
            this._btnSetName = new Prinotix.Forms.Button();
            this._btnSetColor = new Prinotix.Forms.Button();
            this.top = new System.Windows.Forms.FlowLayoutPanel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.top.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.Location = new System.Drawing.Point(0, 4);
            this.HeaderPanel.Size = new System.Drawing.Size(334, 0);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonReset);
            this.panel1.Controls.Add(this.buttonCancel);
            this.panel1.Controls.Add(this.buttonClose);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 521);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(334, 40);
            this.panel1.TabIndex = 1;
            // 
            // buttonReset
            // 
            this.buttonReset.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonReset.Location = new System.Drawing.Point(9, 9);
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.Size = new System.Drawing.Size(103, 23);
            this.buttonReset.TabIndex = 2;
            this.buttonReset.Text = "Reset to Default";
            this.buttonReset.UseVisualStyleBackColor = true;
            this.buttonReset.Click += new System.EventHandler(this.buttonReset_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonCancel.Location = new System.Drawing.Point(161, 9);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonClose.Location = new System.Drawing.Point(242, 9);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 0;
            this.buttonClose.Text = "OK";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // _grid
            // 
            this._grid.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this._grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this._grid.Location = new System.Drawing.Point(0, 0);
            this._grid.Name = "_grid";
            this._grid.Size = new System.Drawing.Size(334, 443);
            this._grid.TabIndex = 1;
            // 
            // _txtName
            // 
            this._txtName.Location = new System.Drawing.Point(20, 6);
            this._txtName.Name = "_txtName";
            this._txtName.Placeholder = "Name…";
            this._txtName.Size = new System.Drawing.Size(220, 20);
            this._txtName.TabIndex = 0;
            // 
            // _btnAdd
            // 
            this._btnAdd.Location = new System.Drawing.Point(76, 35);
            this._btnAdd.Name = "_btnAdd";
            this._btnAdd.Size = new System.Drawing.Size(79, 23);
            this._btnAdd.TabIndex = 2;
            this._btnAdd.Text = "Add";
            // 
            // _btnRemove
            // 
            this._btnRemove.Location = new System.Drawing.Point(161, 35);
            this._btnRemove.Name = "_btnRemove";
            this._btnRemove.Size = new System.Drawing.Size(79, 23);
            this._btnRemove.TabIndex = 3;
            this._btnRemove.Text = "Remove";
            // 
            // _btnSetName
            // 
            this._btnSetName.Location = new System.Drawing.Point(246, 6);
            this._btnSetName.Name = "_btnSetName";
            this._btnSetName.Size = new System.Drawing.Size(79, 23);
            this._btnSetName.TabIndex = 4;
            this._btnSetName.Text = "Rename";
            // 
            // _btnSetColor
            // 
            this._btnSetColor.Location = new System.Drawing.Point(246, 35);
            this._btnSetColor.Name = "_btnSetColor";
            this._btnSetColor.Size = new System.Drawing.Size(79, 23);
            this._btnSetColor.TabIndex = 5;
            this._btnSetColor.Text = "Edit Color";
            // 
            // top
            // 
            this.top.Controls.Add(this._btnSetName);
            this.top.Controls.Add(this._txtName);
            this.top.Controls.Add(this._btnSetColor);
            this.top.Controls.Add(this._btnRemove);
            this.top.Controls.Add(this._btnAdd);
            this.top.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.top.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.top.Location = new System.Drawing.Point(0, 447);
            this.top.Name = "top";
            this.top.Padding = new System.Windows.Forms.Padding(3);
            this.top.Size = new System.Drawing.Size(334, 74);
            this.top.TabIndex = 2;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this._grid);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 4);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(334, 443);
            this.panel2.TabIndex = 3;
            // 
            // CustomColorsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(334, 561);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.top);
            this.Controls.Add(this.panel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CustomColorsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Specify Colors";
            this.Controls.SetChildIndex(this.HeaderPanel, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.top, 0);
            this.Controls.SetChildIndex(this.panel2, 0);
            this.panel1.ResumeLayout(false);
            this.top.ResumeLayout(false);
            this.top.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// panel1 holds the dialog buttons, and panel2 only wraps the grid so that it can fill the
        /// remaining area.
        /// </summary>
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
    }
}
