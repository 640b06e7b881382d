/*
 * Settings panel for HDRI maps that shows and edits an IniSetting. The map type comes from a combo
 * box and the render multiplier from a spinner, and each is written back to IniSetting when it
 * changes. The constructor loads the stored values before attaching the change handlers, so
 * loading does not write back. Through ICategoryType it reports itself as the HDRI tree view
 * category.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.Settings;
using Prinotix.MaxBindings.Plugin;

namespace Prinotix.Manager.Controls
{
    public sealed class HdriPanel : UserControl, ICategoryType
    {
        private IContainer components;
        private Panel panel1;
        private Panel panel2;
        private ToolTipAdvanced toolTip1;
        public Prinotix.Forms.GroupBox VrayHDRIParameters;
        public Prinotix.Forms.ComboBox VrayHdriMapTypeComboBox;
        public Prinotix.Forms.RadioButton UseBitmapTexture;
        public Prinotix.Forms.RadioButton UseVRayHDRI;
        private Label label1;
        private DotnetMaxSpinner HdriMultSpinner;

        public HdriPanel(IniSetting iniSetting)
        {
            IniSetting = iniSetting;
            InitializeComponent();

            // Controls are still built in design mode, but no setting values are loaded and no
            // handlers are attached.
            if (CustomControls.IsInDesignMode())
                return;

            VrayHdriMapTypeComboBox.ItemIndex = (int)IniSetting.MapType;
// ReSharper disable once PossibleLossOfFraction : 精度确认->全统一为decimal类型数值
            HdriMultSpinner.Value = IniSetting.RenderMult;

            UseVRayHDRI.Checked = IniSetting.UseVrayHDRI;
            // The two radio buttons start as opposites, taken from UseVrayHDRI.
            UseBitmapTexture.Checked = !UseVRayHDRI.Checked;

            // The VRay option is usable only if some registered renderer is creatable and flagged
            // as used for materials.
            UseVRayHDRI.Enabled =
                   PluginManager.Instance.Renderers.Any(rend => rend.RenderFlags.HasAnyEnum(RenderFlags.UsedForMaterials) && rend.IsCreatable);

            VrayHdriMapTypeComboBox.IndexChanged += VrayHdriMapTypeComboBox_IndexChanged;
            HdriMultSpinner.ValueChanged += HdriMultSpinner_ValueChanged;
        }

        private void HdriMultSpinner_ValueChanged(object sender, EventArgs e)
        {
            IniSetting.RenderMult = HdriMultSpinner.Value;
        }

        private void VrayHdriMapTypeComboBox_IndexChanged(object sender, EventArgs e)
        {
            // The index is cast straight to HDRIMapType, so the order of the combo's items must
            // match the order of the enum's values.
            IniSetting.MapType = (HDRIMapType)VrayHdriMapTypeComboBox.ItemIndex;
        }

        public IniSetting IniSetting { get; private set; }

        public TreeViewType Type
        {
            get { return TreeViewType.HdriTreeView; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            panel1 = new Panel();
            UseBitmapTexture = new Prinotix.Forms.RadioButton();
            UseVRayHDRI = new Prinotix.Forms.RadioButton();
            panel2 = new Panel();
            VrayHDRIParameters = new Prinotix.Forms.GroupBox();
            label1 = new Label();
            HdriMultSpinner = new DotnetMaxSpinner();
            VrayHdriMapTypeComboBox = new Prinotix.Forms.ComboBox();
            toolTip1 = new ToolTipAdvanced(components);
            panel1.SuspendLayout();
            panel2.SuspendLayout();
            VrayHDRIParameters.SuspendLayout();
            ((ISupportInitialize)HdriMultSpinner).BeginInit();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            panel1.Controls.Add(UseBitmapTexture);
            panel1.Controls.Add(UseVRayHDRI);
            panel1.Dock = DockStyle.Bottom;
            panel1.ForeColor = SystemColors.ControlText;
            panel1.Location = new Point(4, 58);
            panel1.Name = "panel1";
            panel1.Size = new Size(989, 32);
            panel1.TabIndex = 0;
            panel1.AutoSize = true;
            // 
            // UseBitmapTexture
            // 
            UseBitmapTexture.AutoSize = true;
            UseBitmapTexture.Location = new Point(151, 6);
            UseBitmapTexture.Name = "UseBitmapTexture";
            UseBitmapTexture.Size = new Size(139, 17);
            UseBitmapTexture.TabIndex = 1;
            UseBitmapTexture.TabStop = true;
            UseBitmapTexture.Text = "使用位图纹理图";
            UseBitmapTexture.UseVisualStyleBackColor = false;
            // 
            // UseVRayHDRI
            // 
            UseVRayHDRI.AutoSize = true;
            UseVRayHDRI.Location = new Point(9, 6);
            UseVRayHDRI.Name = "UseVRayHDRI";
            UseVRayHDRI.Size = new Size(119, 17);
            UseVRayHDRI.TabIndex = 0;
            UseVRayHDRI.TabStop = true;
            UseVRayHDRI.Text = "使用VRay Hdri贴图";
            UseVRayHDRI.UseVisualStyleBackColor = false;
            // 
            // panel2
            // 
            panel2.AutoSize = true;
            panel2.Controls.Add(VrayHDRIParameters);
            panel2.Dock = DockStyle.Fill;
            panel2.ForeColor = SystemColors.ControlText;
            panel2.Location = new Point(4, 3);
            panel2.Name = "panel2";
            panel2.Size = new Size(989, 55);
            panel2.TabIndex = 1;
            // 
            // VrayHDRIParameters
            // 
            VrayHDRIParameters.Controls.Add(label1);
            VrayHDRIParameters.Controls.Add(HdriMultSpinner);
            VrayHDRIParameters.Controls.Add(VrayHdriMapTypeComboBox);
            VrayHDRIParameters.ForeColor = SystemColors.ControlText;
            VrayHDRIParameters.Location = new Point(4, 3);
            VrayHDRIParameters.Name = "VrayHDRIParameters";
            VrayHDRIParameters.Size = new Size(301, 48);
            VrayHDRIParameters.TabIndex = 0;
            VrayHDRIParameters.TabStop = false;
            VrayHDRIParameters.Text = "Vray HDRI参数:";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(6, 23);
            label1.Name = "label1";
            label1.Size = new Size(67, 13);
            label1.TabIndex = 2;
            label1.Text = "批量渲染:";
            // 
            // HdriMultSpinner
            // 
            HdriMultSpinner.DecimalPlaces = 3;
            HdriMultSpinner.FloatValue = 0F;
            HdriMultSpinner.Increment = 10m;
            HdriMultSpinner.Location = new Point(85, 21);
            HdriMultSpinner.Maximum = 99999m;
            HdriMultSpinner.Minimum = -99999m;
            HdriMultSpinner.Name = "dotnetMaxSpinner1";
            HdriMultSpinner.Size = new Size(60, 20);
            HdriMultSpinner.TabIndex = 1;
            HdriMultSpinner.UseWorldUnits = false;
            HdriMultSpinner.Value = 0m;
            // 
            // VrayHdriMapTypeComboBox
            // 
            VrayHdriMapTypeComboBox.AutoSize = true;
            VrayHdriMapTypeComboBox.Items.AddRange((IEnumerable<object>)new object[] { "角度", "立方", "球形", "球形镜像" });
            VrayHdriMapTypeComboBox.Location = new Point(151, 21);
            VrayHdriMapTypeComboBox.Name = "VrayHdriMapTypeComboBox";
            VrayHdriMapTypeComboBox.Size = new Size(140, 20);
            VrayHdriMapTypeComboBox.TabIndex = 3;
            // 
            // HdriPanel
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            BorderStyle = System.Windows.Forms.BorderStyle.None;
            Controls.Add(panel2);
            Controls.Add(panel1);
            Name = "HdriPanel";
            Padding = new Padding(4, 3, 3, 3);
            Size = new Size(996, 93);
            AutoSize = true;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            panel2.ResumeLayout(false);
            VrayHDRIParameters.ResumeLayout(false);
            VrayHDRIParameters.PerformLayout();
            ((ISupportInitialize)HdriMultSpinner).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Explicit ICategoryType member that reads and sets the control's own Visible.
        /// </summary>
        bool ICategoryType.Visible
        {
            get { return Visible; }
            set { Visible = value; }
        }
    }
}
