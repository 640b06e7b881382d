/*
 * A WinForms panel for the Textures asset category that edits texture map size, real-world units,
 * the proportion lock, the default material and how materials are merged. It has two modes.
 * Normally every control reads and writes the saved merge options in Setting. When the edit toggle
 * is checked, the width, height and real-world controls instead read and write the TextureInfo
 * last reported by MaxScript.CreateTexture. Change handlers are detached around each programmatic
 * update so that loading values is not stored as a user edit. The constructor wires the control
 * events and the CreateTexture and FilePostOpen events, and first parenting adds the material and
 * notification hooks. Parent_HandleDestroyed and Instance_Disposing remove the host-level ones
 * again.
 */
using Prinotix.Configuration;
using Prinotix.Drawing;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization;
using Prinotix.MaxBindings;
using Prinotix.MaxBindings.Plugin;
using Prinotix.MaxOps;
using Prinotix.Proxy;
using MaxCustomControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Manager.Controls
{
    /// <summary>
    /// Setting and Type satisfy ICategoryType for the Textures category, and the explicit Visible
    /// member forwards to the control's own visibility.
    /// </summary>
    public sealed class TexturesPanel : UserControl, ICategoryType
    {
        /// <summary>
        /// Holds components created with it, such as toolTip1, so they are released when Dispose is
        /// called with disposing true.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Prinotix.Forms.GroupBox groupBoxTextureMap;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private Prinotix.Forms.ToolTipAdvanced toolTip1;
        private DotnetMaxSpinnerExtended numericUpDownHeight;
        private DotnetMaxSpinnerExtended numericUpDownWidth;
        private Prinotix.Forms.CheckBox chkBtnEditLastMaterial;
        private Prinotix.Forms.CheckBox chkProportion;
        private Prinotix.Forms.CheckBox chkRealWorld;
        private Prinotix.Forms.ComboBoxEx SetDefaultMaterialComboBox;
        public Prinotix.Forms.TableLayoutPanelEx ScrollPanel;
        private Prinotix.Forms.GroupBox mat_default_settings_group;
        private Prinotix.Forms.RadioButton chkUseExistingMat;
        private Prinotix.Forms.RadioButton chkReplaceExistingMat;
        private Prinotix.Forms.RadioButton chkKeepNameNewMat;
        private Prinotix.Forms.RadioButton chkShowDialog;
        /// <summary>
        /// The texture last reported by CreateTexture, or null when none is held. Edit mode works
        /// on this object, and the handlers reach it through the edit toggle's checked state.
        /// </summary>
        private Prinotix.MaxBindings.TextureInfo textureInfo;
        /// <summary>
        /// A sentinel entry that is appended last to the default material list. Picking it opens
        /// the template settings form and is never saved as the default material.
        /// </summary>
        internal const string EDIT_MAT_TEMPLATE = "Edit Material Templates";
        /// <summary>
        /// Key passed to PluginContext.Get, through which Setting and the settings form's paths are
        /// resolved.
        /// </summary>
        private readonly Product.Plugin _plugin;

        /// <summary>
        /// When disposing is false, only the base class runs and the component container is left
        /// alone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. All visible texts set here are overwritten by ApplyLocalization, and
        /// the spinners' starting increment of 10 is later reset by UpdateIncrement to match the
        /// unit mode.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.groupBoxTextureMap = new Prinotix.Forms.GroupBox();
            this.numericUpDownHeight = new DotnetMaxSpinnerExtended();
            this.numericUpDownWidth = new DotnetMaxSpinnerExtended();
            this.chkBtnEditLastMaterial = new Prinotix.Forms.CheckBox();
            this.chkProportion = new Prinotix.Forms.CheckBox();
            this.chkRealWorld = new Prinotix.Forms.CheckBox();
            this.SetDefaultMaterialComboBox = new Prinotix.Forms.ComboBoxEx();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.mat_default_settings_group = new Prinotix.Forms.GroupBox();
            this.chkUseExistingMat = new Prinotix.Forms.RadioButton();
            this.chkReplaceExistingMat = new Prinotix.Forms.RadioButton();
            this.chkKeepNameNewMat = new Prinotix.Forms.RadioButton();
            this.chkShowDialog = new Prinotix.Forms.RadioButton();
            this.toolTip1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
            this.ScrollPanel = new Prinotix.Forms.TableLayoutPanelEx();
            this.groupBoxTextureMap.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownHeight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownWidth)).BeginInit();
            this.mat_default_settings_group.SuspendLayout();
            this.ScrollPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxTextureMap
            // 
            this.groupBoxTextureMap.Controls.Add(this.numericUpDownHeight);
            this.groupBoxTextureMap.Controls.Add(this.numericUpDownWidth);
            this.groupBoxTextureMap.Controls.Add(this.chkBtnEditLastMaterial);
            this.groupBoxTextureMap.Controls.Add(this.chkProportion);
            this.groupBoxTextureMap.Controls.Add(this.chkRealWorld);
            this.groupBoxTextureMap.Controls.Add(this.SetDefaultMaterialComboBox);
            this.groupBoxTextureMap.Controls.Add(this.label2);
            this.groupBoxTextureMap.Controls.Add(this.label1);
            this.groupBoxTextureMap.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxTextureMap.Location = new System.Drawing.Point(6, 6);
            this.groupBoxTextureMap.Margin = new System.Windows.Forms.Padding(6);
            this.groupBoxTextureMap.Name = "groupBoxTextureMap";
            this.groupBoxTextureMap.Size = new System.Drawing.Size(291, 98);
            this.groupBoxTextureMap.TabIndex = 0;
            this.groupBoxTextureMap.TabStop = false;
            this.groupBoxTextureMap.Text = "TextureMap Options:";
            // 
            // numericUpDownHeight
            // 
            this.numericUpDownHeight.DecimalPlaces = 3;
            this.numericUpDownHeight.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDownHeight.Location = new System.Drawing.Point(198, 41);
            this.numericUpDownHeight.Name = "numericUpDownHeight";
            this.numericUpDownHeight.Size = new System.Drawing.Size(64, 20);
            this.numericUpDownHeight.TabIndex = 0;
            // 
            // numericUpDownWidth
            // 
            this.numericUpDownWidth.DecimalPlaces = 3;
            this.numericUpDownWidth.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDownWidth.Location = new System.Drawing.Point(198, 15);
            this.numericUpDownWidth.Name = "numericUpDownWidth";
            this.numericUpDownWidth.Size = new System.Drawing.Size(64, 20);
            this.numericUpDownWidth.TabIndex = 1;
            // 
            // chkBtnEditLastMaterial
            // 
            this.chkBtnEditLastMaterial.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkBtnEditLastMaterial.Enabled = false;
            this.chkBtnEditLastMaterial.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.chkBtnEditLastMaterial.Location = new System.Drawing.Point(144, 66);
            this.chkBtnEditLastMaterial.Name = "chkBtnEditLastMaterial";
            this.chkBtnEditLastMaterial.Size = new System.Drawing.Size(117, 20);
            this.chkBtnEditLastMaterial.TabIndex = 7;
            this.chkBtnEditLastMaterial.Text = "Edit Texture";
            this.chkBtnEditLastMaterial.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // chkProportion
            // 
            this.chkProportion.AutoSize = true;
            this.chkProportion.Location = new System.Drawing.Point(6, 42);
            this.chkProportion.Name = "chkProportion";
            this.chkProportion.Size = new System.Drawing.Size(130, 18);
            this.chkProportion.TabIndex = 3;
            this.chkProportion.Text = "Constrain Proportions";
            // 
            // chkRealWorld
            // 
            this.chkRealWorld.AutoSize = true;
            this.chkRealWorld.Location = new System.Drawing.Point(6, 18);
            this.chkRealWorld.Name = "chkRealWorld";
            this.chkRealWorld.Size = new System.Drawing.Size(100, 18);
            this.chkRealWorld.TabIndex = 2;
            this.chkRealWorld.Text = "Use Real-World";
            // 
            // SetDefaultMaterialComboBox
            // 
            this.SetDefaultMaterialComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SetDefaultMaterialComboBox.Location = new System.Drawing.Point(6, 66);
            this.SetDefaultMaterialComboBox.MaxDropDownItems = 60;
            this.SetDefaultMaterialComboBox.Name = "SetDefaultMaterialComboBox";
            this.SetDefaultMaterialComboBox.Size = new System.Drawing.Size(130, 21);
            this.SetDefaultMaterialComboBox.TabIndex = 8;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(144, 41);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Height:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(144, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(38, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Width:";
            // 
            // mat_default_settings_group
            // 
            this.mat_default_settings_group.Controls.Add(this.chkUseExistingMat);
            this.mat_default_settings_group.Controls.Add(this.chkReplaceExistingMat);
            this.mat_default_settings_group.Controls.Add(this.chkKeepNameNewMat);
            this.mat_default_settings_group.Controls.Add(this.chkShowDialog);
            this.mat_default_settings_group.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mat_default_settings_group.Location = new System.Drawing.Point(309, 6);
            this.mat_default_settings_group.Margin = new System.Windows.Forms.Padding(6);
            this.mat_default_settings_group.Name = "mat_default_settings_group";
            this.mat_default_settings_group.Size = new System.Drawing.Size(181, 98);
            this.mat_default_settings_group.TabIndex = 1;
            this.mat_default_settings_group.TabStop = false;
            this.mat_default_settings_group.Text = "New Material:";
            // 
            // chkUseExistingMat
            // 
            this.chkUseExistingMat.Location = new System.Drawing.Point(6, 15);
            this.chkUseExistingMat.Name = "chkUseExistingMat";
            this.chkUseExistingMat.Size = new System.Drawing.Size(151, 18);
            this.chkUseExistingMat.TabIndex = 0;
            this.chkUseExistingMat.Text = "Use Scene Material\\Map";
            // 
            // chkReplaceExistingMat
            // 
            this.chkReplaceExistingMat.Location = new System.Drawing.Point(6, 33);
            this.chkReplaceExistingMat.Name = "chkReplaceExistingMat";
            this.chkReplaceExistingMat.Size = new System.Drawing.Size(151, 18);
            this.chkReplaceExistingMat.TabIndex = 2;
            this.chkReplaceExistingMat.Text = "Use Merged Material\\Map";
            // 
            // chkKeepNameNewMat
            // 
            this.chkKeepNameNewMat.Location = new System.Drawing.Point(6, 51);
            this.chkKeepNameNewMat.Name = "chkKeepNameNewMat";
            this.chkKeepNameNewMat.Size = new System.Drawing.Size(151, 18);
            this.chkKeepNameNewMat.TabIndex = 0;
            this.chkKeepNameNewMat.Text = "Create New Material\\Map";
            // 
            // chkShowDialog
            // 
            this.chkShowDialog.Location = new System.Drawing.Point(6, 69);
            this.chkShowDialog.Name = "chkShowDialog";
            this.chkShowDialog.Size = new System.Drawing.Size(151, 18);
            this.chkShowDialog.TabIndex = 3;
            this.chkShowDialog.Text = "Show Dialog";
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
            this.ScrollPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 61.25761F));
            this.ScrollPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 38.74239F));
            this.ScrollPanel.Controls.Add(this.groupBoxTextureMap, 0, 0);
            this.ScrollPanel.Controls.Add(this.mat_default_settings_group, 1, 0);
            this.ScrollPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.ScrollPanel.Location = new System.Drawing.Point(0, 0);
            this.ScrollPanel.Name = "ScrollPanel";
            this.ScrollPanel.RowCount = 1;
            this.ScrollPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.ScrollPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.ScrollPanel.Size = new System.Drawing.Size(496, 110);
            this.ScrollPanel.TabIndex = 0;
            // 
            // TexturesPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.ScrollPanel);
            this.Name = "TexturesPanel";
            this.Padding = new System.Windows.Forms.Padding(0, 0, 0, 6);
            this.Size = new System.Drawing.Size(501, 116);
            this.groupBoxTextureMap.ResumeLayout(false);
            this.groupBoxTextureMap.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownHeight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownWidth)).EndInit();
            this.mat_default_settings_group.ResumeLayout(false);
            this.ScrollPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Order matters here: controls must exist before ApplyLocalization fills their texts, and
        /// settings are loaded into controls before any value handler is attached.
        /// </summary>
        public TexturesPanel(Product.Plugin plugin)
        {
            _plugin = plugin;
            InitializeComponent();
            ApplyLocalization();

            // In the designer the constructor stops here, so no settings, host events or plugin
            // context are touched.
            if (CustomControls.IsInDesignMode()) { return; }

            // A stored merge option with no matching radio button falls back to ShowDialog and is
            // written back, so one button is always checked. The CheckedChanged handlers are
            // attached only after this, so the initial check does not write to settings.
            var matBox = this.MergeOptionButton(Setting.MergeOptions.TextureMaterialMerge);
            if (matBox is null)
            {
                Setting.MergeOptions.TextureMaterialMerge = MaterialMerge.AskUser;
                matBox = this.MergeOptionButton(MaterialMerge.AskUser);
            }
            matBox.Checked = true;

            foreach (var obj in this.MergeOptionButtons)
            {
                obj.Value.CheckedChanged += this.MergeOptions_CheckedChanged;
            };

            // These loads happen while HeightValueChanged, WidthValueChanged and the checkbox
            // handlers are still detached, so nothing here is written back to settings.
            chkRealWorld.Checked = Setting.Properties.MergeOptions.UseRealWorld;
            chkProportion.Checked = Setting.Properties.MergeOptions.BitmapProportions;
            // With proportions constrained, height is derived from width and cannot be typed
            // directly.
            numericUpDownHeight.Enabled = !chkProportion.Checked;

            numericUpDownWidth.UseWorldUnits = chkRealWorld.Checked;
            numericUpDownHeight.UseWorldUnits = chkRealWorld.Checked;

            numericUpDownWidth.Value = Convert.ToDecimal(Setting.Properties.MergeOptions.BitmapWidth);
            numericUpDownHeight.Value = Convert.ToDecimal(Setting.Properties.MergeOptions.BitmapHeight);
            // The list holds only the saved default for now, so the box can show it. The full list
            // is built on the first drop-down by UpdateDiffuseMaterialsList.
            SetDefaultMaterialComboBox.Items.Add(Setting.MergeOptions.DefaultMaterial);
            SetDefaultMaterialComboBox.Text = Setting.MergeOptions.DefaultMaterial;

            SetDefaultMaterialComboBox.SelectedIndexChanged += this.SetDefaultMaterialComboBox_IndexChanged;
            this.SetDefaultMaterialComboBox.DropDown += this.UpdateDiffuseMaterialsList;
            numericUpDownHeight.ValueChanged += HeightValueChanged;
            numericUpDownWidth.ValueChanged += WidthValueChanged;
            this.chkRealWorld.CheckedChanged += RealWorld_CheckedChanged;
            this.chkProportion.CheckedChanged += Proportion_CheckedChanged;
            // These two host-level events are removed again in Parent_HandleDestroyed and
            // UnSubscribeMaxNotificationListener.
            MaxScript.CreateTexture += CommonProperties_CreateTexture;
            MaxOps.Scene.FilePostOpen += CommonProperties_NotFoundTexture;
            chkBtnEditLastMaterial.CheckedChanged += chkBtnEditLastMaterial_CheckedChanged;
            toolTip1.SetToolTip(chkBtnEditLastMaterial, Localization.Properties.Resources.TexturesPanel_EditLastAppliedTextureTooltip);
            // With no texture held, the edit toggle stays disabled as the designer left it.
            this.textureInfo = null;
            // Teardown and material change hooks wait until the panel is parented, because they
            // need Parent.
            this.ParentChanged += TexturesPanel_ParentChanged;
            // This is run once by hand so the spinner increments match the starting real-world
            // state. It returns early when the current renderer lacks real-world support.
            RealWorld_CheckedChanged(chkRealWorld, EventArgs.Empty);
            // Every locale change reapplies all texts and the four merge tooltips.
            Localization.Properties.Resources.LocaleChanged += (s, e) => ApplyLocalization();
        }

        /// <summary>
        /// Only fixed resource strings are assigned here, so it can run any number of times. The
        /// edit toggle's tooltip is set in the constructor instead.
        /// </summary>
        private void ApplyLocalization()
        {
            groupBoxTextureMap.Text = Localization.Properties.Resources.TexturesPanel_TextureMapOptionsColon;
            chkBtnEditLastMaterial.Text = Localization.Properties.Resources.TexturesPanel_EditTexture;
            chkProportion.Text = Localization.Properties.Resources.MaterialsPanel_ConstrainProportions;
            chkRealWorld.Text = Localization.Properties.Resources.MaterialsPanel_UseRealWorld;
            label2.Text = Localization.Properties.Resources.ConvertImages_Height;
            label1.Text = Localization.Properties.Resources.ConvertImages_Width;
            mat_default_settings_group.Text = Localization.Properties.Resources.TexturesPanel_NewMaterialColon;
            chkUseExistingMat.Text = Localization.Properties.Resources.TexturesPanel_UseSceneMaterialMap;
            chkReplaceExistingMat.Text = Localization.Properties.Resources.TexturesPanel_UseMergedMaterialMap;
            chkKeepNameNewMat.Text = Localization.Properties.Resources.TexturesPanel_CreateNewMaterialMap;
            chkShowDialog.Text = Localization.Properties.Resources.MergeOptions_DisplayDialog;
            toolTip1.SetToolTip(chkUseExistingMat, Localization.Properties.Resources.TexturesPanel_UseSceneMaterialTooltip);
            toolTip1.SetToolTip(chkReplaceExistingMat, Localization.Properties.Resources.TexturesPanel_UseMergedMaterialTooltip);
            toolTip1.SetToolTip(chkKeepNameNewMat, Localization.Properties.Resources.TexturesPanel_CreateNewMaterialTooltip);
            toolTip1.SetToolTip(chkShowDialog, Localization.Properties.Resources.MergeOptions_ShowDialogTooltip);
        }

        /// <summary>
        /// Fixed pairing of the four MaterialMerge values with their radio buttons, used for
        /// lookups in both directions. A new iterator is produced on each enumeration, so the
        /// mapping always reflects the current fields.
        /// </summary>
        private IEnumerable<KeyValuePair<MaterialMerge, Prinotix.Forms.RadioButton>> MergeOptionButtons
        {
            get
            {
                yield return new KeyValuePair<MaterialMerge, Prinotix.Forms.RadioButton>(
                    MaterialMerge.UseSceneMaterial, chkUseExistingMat);
                yield return new KeyValuePair<MaterialMerge, Prinotix.Forms.RadioButton>(
                    MaterialMerge.UseMergedMaterial, chkReplaceExistingMat);
                yield return new KeyValuePair<MaterialMerge, Prinotix.Forms.RadioButton>(
                    MaterialMerge.KeepName, chkKeepNameNewMat);
                yield return new KeyValuePair<MaterialMerge, Prinotix.Forms.RadioButton>(
                    MaterialMerge.AskUser, chkShowDialog);
            }
        }

        /// <summary>
        /// Linear search over the four pairs. It returns null for any MaterialMerge value without a
        /// button, which callers answer by falling back to AskUser.
        /// </summary>
        private Prinotix.Forms.RadioButton MergeOptionButton(MaterialMerge option)
        {
            foreach (var obj in this.MergeOptionButtons)
            {
                if (obj.Key == option) { return obj.Value; }
            }
            return null;
        }

        /// <summary>
        /// Syncs the radio buttons with settings that may have changed elsewhere, using the same
        /// fallback to AskUser as the constructor.
        /// </summary>
        public void ReloadOptions()
        {
            var matBox = this.MergeOptionButton(Setting.MergeOptions.TextureMaterialMerge);
            if (matBox is null)
            {
                Setting.MergeOptions.TextureMaterialMerge = MaterialMerge.AskUser;
                matBox = this.MergeOptionButton(MaterialMerge.AskUser);
            }
            // Returning when the button is already checked avoids a needless write. The handlers
            // are detached only around the forced check, so syncing from settings never writes
            // back into settings.
            if (matBox?.Checked != false) { return; }

            foreach (var obj in this.MergeOptionButtons)
            {
                obj.Value.CheckedChanged -= this.MergeOptions_CheckedChanged;
            };
            // All four radio buttons share mat_default_settings_group, so checking this one
            // unchecks the one that was checked before.
            matBox.Checked = true;
            foreach (var obj in this.MergeOptionButtons)
            {
                obj.Value.CheckedChanged += this.MergeOptions_CheckedChanged;
            };
        }

        /// <summary>
        /// Read from the current renderer on every access, so a renderer switch takes effect the
        /// next time real-world units are toggled.
        /// </summary>
        private bool IsRealWorldSupport { get => MaxBindings.Plugin.PluginManager.Renderer.CurrentRenderer.Texture.IsRealWorldSupport; }

        /// <summary>
        /// Switches between editing the held texture and editing saved defaults, and reloads the
        /// width, height and real-world controls from the chosen source.
        /// </summary>
        private void chkBtnEditLastMaterial_CheckedChanged(object sender, EventArgs e)
        {
            if (this.chkBtnEditLastMaterial.Checked)
            {
                // A checked state with no texture, or with a handle below 1, is undone here.
                // Setting Checked to false re-enters this handler, which then takes the unchecked
                // branch and restores the saved defaults.
                if (this.textureInfo == null || this.textureInfo.BitmapTextureHandle < 1)
                {
                    this.chkBtnEditLastMaterial.Enabled = false;
                    this.chkBtnEditLastMaterial.Checked = false;
                    return;
                }
            }

            // While the panel is pushing values into the controls, the change handlers are
            // detached so loading a texture's or the settings' values is not written back as a
            // user edit. They are attached again at the end, except on the early return when no
            // texture is held.
            this.SetDefaultMaterialComboBox.Enabled = !this.chkBtnEditLastMaterial.Checked;
            // Proportion_CheckedChanged stays attached. When the else branch changes
            // chkProportion, that handler runs in default mode and saves the same value again,
            // then updates the height spinner's Enabled state.
            this.numericUpDownHeight.ValueChanged -= HeightValueChanged;
            this.numericUpDownWidth.ValueChanged -= WidthValueChanged;
            this.chkRealWorld.CheckedChanged -= RealWorld_CheckedChanged;

            // Checked means the controls now show the last applied texture rather than the saved
            // defaults. The default material box is disabled in that mode because it only applies
            // to defaults.
            if (this.chkBtnEditLastMaterial.Checked)
            {
                if (textureInfo == null) { return; }

                // In edit mode the proportion checkbox keeps its current state, because the
                // texture carries no proportion flag here.
                this.chkRealWorld.Checked = textureInfo.RealWorldScale;
                numericUpDownWidth.UseWorldUnits = chkRealWorld.Checked;
                numericUpDownHeight.UseWorldUnits = chkRealWorld.Checked;

                // WidthValueChanged is detached at this point, so loading the width does not
                // recompute the height through the proportion rule.
                numericUpDownWidth.Value = Convert.ToDecimal(textureInfo.Width);
                numericUpDownHeight.Value = Convert.ToDecimal(textureInfo.Height);
            }
            else
            {
                // Leaving edit mode restores every control to the saved defaults, discarding
                // nothing, because texture edits were written straight to textureInfo.
                chkRealWorld.Checked = Setting.Properties.MergeOptions.UseRealWorld;
                chkProportion.Checked = Setting.Properties.MergeOptions.BitmapProportions;
                numericUpDownHeight.Enabled = !chkProportion.Checked;

                numericUpDownWidth.UseWorldUnits = chkRealWorld.Checked;
                numericUpDownHeight.UseWorldUnits = chkRealWorld.Checked;

                numericUpDownWidth.Value = Convert.ToDecimal(Setting.Properties.MergeOptions.BitmapWidth);
                numericUpDownHeight.Value = Convert.ToDecimal(Setting.Properties.MergeOptions.BitmapHeight);
            }

            this.numericUpDownHeight.ValueChanged += HeightValueChanged;
            this.numericUpDownWidth.ValueChanged += WidthValueChanged;
            this.chkRealWorld.CheckedChanged += RealWorld_CheckedChanged;
        }

        /// <summary>
        /// Runs on MaxScript.CreateTexture, and e.TextureInfo may be null. Unchecking the toggle
        /// below re-enters chkBtnEditLastMaterial_CheckedChanged, whose unchecked branch reloads
        /// the saved defaults and does not read the new texture.
        /// </summary>
        private void CommonProperties_CreateTexture(object sender, CreateTextureEventArgs e)
        {
            if (IsDisposed) { return; }
            // The previous texture's events are detached before the reference is replaced, so a
            // stale texture can no longer clear or edit the new one. A newly created texture
            // always leaves edit mode.
            if (textureInfo?.Texture != null)
            {
                textureInfo.Texture.NotFoundTexture -= CommonProperties_NotFoundTexture;
                textureInfo.Texture.TextureChanged -= OnTextureChanged;
            }
            textureInfo = e.TextureInfo;
            if (chkBtnEditLastMaterial.Checked)
            { chkBtnEditLastMaterial.Checked = false; }
            // The button is enabled for any nonzero handle, but events are hooked only for a
            // positive one. A negative handle therefore enables the button, yet checking it is
            // refused by chkBtnEditLastMaterial_CheckedChanged. TextureChanged is followed only
            // for PBR texture maps.
            chkBtnEditLastMaterial.Enabled = textureInfo != null && textureInfo.BitmapTextureHandle != 0;
            // Only a positive handle gets the missing-texture hook, so only such textures are
            // dropped by CommonProperties_NotFoundTexture.
            if (textureInfo != null && textureInfo.BitmapTextureHandle > 0)
            {
                textureInfo.Texture.NotFoundTexture += CommonProperties_NotFoundTexture;
                if (textureInfo.PbrTexturemap)
                { textureInfo.Texture.TextureChanged += OnTextureChanged; }
            }
        }

        /// <summary>
        /// This handles both a texture going missing and any scene file opening. In either case the
        /// held texture is dropped and editing is switched off.
        /// </summary>
        private void CommonProperties_NotFoundTexture(object sender, EventArgs e)
        {
            if (IsDisposed) { return; }
            if (textureInfo?.Texture != null)
            {
                textureInfo.Texture.NotFoundTexture -= CommonProperties_NotFoundTexture;
                textureInfo.Texture.TextureChanged -= OnTextureChanged;
            }
            this.textureInfo = null;
            // If the toggle was checked, this re-enters the toggle handler and reloads the saved
            // defaults before the button is disabled.
            chkBtnEditLastMaterial.Checked = false;
            chkBtnEditLastMaterial.Enabled = false;
        }

        /// <summary>
        /// Forwards a change of a PBR texture to the host as a TextureEdit command carrying the
        /// held info. The owner is whatever form the panel is in at that moment.
        /// </summary>
        private void OnTextureChanged(object sender, EventArgs e)
        {
            if (IsDisposed || textureInfo?.Texture == null) { return; }

            MaxScript.OnMaxScriptCommand(FindForm(), MaxScriptCommands.TextureEdit, textureInfo);
        }

        /// <summary>
        /// Switching options raises CheckedChanged on both the old and the new button. The
        /// unchecked call is ignored, so only the new choice is saved, once.
        /// </summary>
        private void MergeOptions_CheckedChanged(object sender, EventArgs e)
        {
            var mat = (System.Windows.Forms.RadioButton)sender;
            if (!mat.Checked) { return; }
            foreach (var obj in this.MergeOptionButtons)
            {
                if (obj.Value == mat)
                {
                    Setting.MergeOptions.TextureMaterialMerge = obj.Key;
                    return;
                }
            }
        }

        /// <summary>
        /// Example: with materials A (enabled) and B (disabled), the items become Default Material,
        /// A and then the template entry.
        /// </summary>
        private void UpdateDiffuseMaterialsList(object sender, EventArgs e)
        {
            // The list is rebuilt on the first drop-down only. PluginManager_MaterialsChanged
            // re-attaches this handler so the next drop-down rebuilds it again. TextChanged is
            // detached while the items and the text are reset.
            this.SetDefaultMaterialComboBox.DropDown -= this.UpdateDiffuseMaterialsList;
            this.SetDefaultMaterialComboBox.TextChanged -= this.SetDefaultMaterialComboBox_IndexChanged;
            var mat = Setting.MergeOptions.DefaultMaterial;
            // A default material that is no longer enabled is reset to "Default Material" and
            // saved. The list is then rebuilt with that entry first and the template editor entry
            // last, which gets the highlight colour.
            if (!Setting.Properties.MergeOptions.IsEnabledMaterial(mat)) { mat = Setting.MergeOptions.DefaultMaterial = "Default Material"; }
            // The host is asked to enumerate material names before PluginManager's material list
            // is read below.
            MaxScript.OnMaxScriptCommand(FindForm(), MaxScriptCommands.EnumerateMaterialNames);
            var list = PluginManager.Instance.Materials.Select(material => { return material.DisplayName; }).ToList();
            list.RemoveAll(material => !Setting.Properties.MergeOptions.IsEnabledMaterial(material));
            list.Insert(0, "Default Material");
            list.Add(EDIT_MAT_TEMPLATE);
            SetDefaultMaterialComboBox.Items.Clear();
            SetDefaultMaterialComboBox.Items.AddRange(list.ToArray());
            // Half the combo background and half the theme accent, applied to the last item, which
            // is the template entry.
            var itemHighlight = Colors.Mix(SetDefaultMaterialComboBox.BackColor, ThemeColors.AccentColor, .5f);
            SetDefaultMaterialComboBox.SetItemColor(SetDefaultMaterialComboBox.Items.Count - 1, itemHighlight);
            // SelectedIndexChanged is still attached, so selecting the matching item here may run
            // SetDefaultMaterialComboBox_IndexChanged, which would save the same name again.
            SetDefaultMaterialComboBox.Text = mat;
            this.SetDefaultMaterialComboBox.TextChanged += this.SetDefaultMaterialComboBox_IndexChanged;
        }

        /// <summary>
        /// This is hooked to SelectedIndexChanged in the constructor and to TextChanged after a
        /// list rebuild. Choosing the template entry opens the settings form modally instead of
        /// saving it. Afterwards the saved default is shown again without re-triggering.
        /// </summary>
        private void SetDefaultMaterialComboBox_IndexChanged(object sender, EventArgs e)
        {
            if (SetDefaultMaterialComboBox.Text == EDIT_MAT_TEMPLATE)
            {
                // When the panel is not inside a form, no dialog opens and the template text stays
                // shown.
                if (FindForm() is Form owner)
                {
                    Form form = new PbrTexturesSettingsForm(PluginContext.Get(_plugin).Paths.Settings, 1, _plugin)
                    {
                        Owner = owner
                    };
                    form.ShowDialog(owner);
                    this.SetDefaultMaterialComboBox.TextChanged -= this.SetDefaultMaterialComboBox_IndexChanged;
                    // The template entry is never kept as the default, so the box goes back to the
                    // saved name once the dialog closes.
                    SetDefaultMaterialComboBox.Text = Setting.MergeOptions.DefaultMaterial;
                    this.SetDefaultMaterialComboBox.TextChanged += this.SetDefaultMaterialComboBox_IndexChanged;
                }
            }
            else
            {
                // Any other entry is saved as it is shown, including "Default Material".
                Setting.MergeOptions.DefaultMaterial = SetDefaultMaterialComboBox.Text;
            }
            toolTip1.SetToolTip(SetDefaultMaterialComboBox, SetDefaultMaterialComboBox.Text);
        }

        /// <summary>
        /// Removing before adding leaves exactly one DropDown subscription, whether or not the last
        /// drop-down already removed it, because removing an absent handler has no effect.
        /// </summary>
        private void PluginManager_MaterialsChanged(object sender, EventArgs e)
        {
            this.SetDefaultMaterialComboBox.DropDown -= this.UpdateDiffuseMaterialsList;
            this.SetDefaultMaterialComboBox.DropDown += this.UpdateDiffuseMaterialsList;
            var mat = Setting.MergeOptions.DefaultMaterial;
            // The saved name is checked against the host's current materials, so a renamed or
            // removed material cannot stay the default.
            var dmat = PluginManager.Material.GetDefaultMaterial(mat);
            // The saved default is reset when no material matches it, or when the match's display
            // name differs.
            if (dmat == null || dmat.DisplayName != mat)
            {
                mat = Setting.MergeOptions.DefaultMaterial = "Default Material";
                this.SetDefaultMaterialComboBox.TextChanged -= this.SetDefaultMaterialComboBox_IndexChanged;
                SetDefaultMaterialComboBox.Text = mat;
                this.SetDefaultMaterialComboBox.TextChanged += this.SetDefaultMaterialComboBox_IndexChanged;
            }
        }

        #region ICategoryType Implementations

        /// <summary>
        /// Resolved through the plugin context on every access, not cached by the panel.
        /// </summary>
        public Manager.Configuration Setting { get => PluginContext.Get(_plugin).Config; }

        public AssetCategory Type { get => AssetCategory.Textures; }

        /// <summary>
        /// Writes the height to the held texture in edit mode and to the saved default otherwise.
        /// The edit toggle can only stay checked while a texture is held.
        /// </summary>
        private void HeightValueChanged(object sender, EventArgs e)
        {
            var value = numericUpDownHeight.FloatValue;
            // Values with a magnitude under 0.001 are treated as 1, so a zero size is never
            // stored. For example, 0.0004 becomes 1.
            if (Math.Abs(value) < 1f / 1000) { value = 1; }
            if (chkBtnEditLastMaterial.Checked)
            {
                this.textureInfo.Height = value;
            }
            else
            {
                Setting.Properties.MergeOptions.BitmapHeight = value;
            }
        }

        private void WidthValueChanged(object sender, EventArgs e)
        {
            // With proportions constrained, height follows width times the aspect ratio. For
            // example, a width of 2 with a saved height of 50 over a width of 100 gives a height
            // of 1. Setting the height spinner fires HeightValueChanged, which stores it. The
            // ratio uses the saved width before it is updated below.
            if (chkProportion.Checked)
            {
                // The 0.001 floor here only affects the computed height. The width stored below is
                // the spinner's own value.
                var value = numericUpDownWidth.FloatValue;
                if (Math.Abs(value) < 1f / 1000) { value = 1; }
                float as_ratio;
                if (this.chkBtnEditLastMaterial.Checked)
                {
                    // In edit mode the ratio comes from the texture itself rather than from the
                    // saved sizes.
                    as_ratio = this.textureInfo.BitmapAspectRatio;
                }
                else
                {
                    // A saved width of 0 makes this ratio infinite or NaN.
                    as_ratio = Setting.Properties.MergeOptions.BitmapHeight
                        / Setting.Properties.MergeOptions.BitmapWidth;
                }
                var height = value * as_ratio;
                // Unlike Proportion_CheckedChanged, this path does not clamp the height before
                // converting it to decimal.
                numericUpDownHeight.Value = Convert.ToDecimal(height);
            }
            if (chkBtnEditLastMaterial.Checked)
            {
                this.textureInfo.Width = Convert.ToSingle(numericUpDownWidth.Value);
            }
            else
            {
                Setting.Properties.MergeOptions.BitmapWidth = Convert.ToSingle(numericUpDownWidth.Value);
            }
        }

        /// <summary>
        /// In default mode, checking the box does not recompute the height at once. The height
        /// follows the next width change instead.
        /// </summary>
        private void Proportion_CheckedChanged(object sender, EventArgs e)
        {
            if (chkBtnEditLastMaterial.Checked)
            {
                if (chkProportion.Checked)
                {
                    // Height is clamped to plus or minus 10000 before it is converted to decimal.
                    // For example, a width of 500 at a ratio of 40 gives 20000, which is clamped
                    // to 10000.
                    var height = numericUpDownWidth.FloatValue * textureInfo.BitmapAspectRatio;
                    if (height > 10000.0f) { height = 10000.0f; }
                    if (height < -10000.0f) { height = -10000.0f; }
                    // Setting the height spinner fires HeightValueChanged, which writes the
                    // clamped height to the held texture.
                    numericUpDownHeight.Value = Convert.ToDecimal(height);
                }
            }
            else
            {
                // Only the default mode saves the proportion flag. While editing a texture the
                // flag is kept only on the checkbox.
                Setting.Properties.MergeOptions.BitmapProportions = chkProportion.Checked;
            }
            // Height stays editable only while proportions are free, in both modes.
            numericUpDownHeight.Enabled = !chkProportion.Checked;
        }

        /// <summary>
        /// Also called once by hand from the constructor, with the handlers it detaches already
        /// attached by then.
        /// </summary>
        private void RealWorld_CheckedChanged(object sender, EventArgs e)
        {
            // When the renderer lacks real-world support, the checkbox change is neither applied
            // nor saved.
            if (!IsRealWorldSupport)
            {
                return;
            }

            // Switching units reloads the width and height from their source, so the value
            // handlers are detached to keep the reload from being stored as an edit or rescaled by
            // the proportion rule.
            this.numericUpDownHeight.ValueChanged -= HeightValueChanged;
            this.numericUpDownWidth.ValueChanged -= WidthValueChanged;

            numericUpDownWidth.UseWorldUnits = chkRealWorld.Checked;
            numericUpDownHeight.UseWorldUnits = chkRealWorld.Checked;
            // Steps follow the unit mode: 10 in world units and 1 otherwise.
            UpdateIncrement(this.numericUpDownWidth);
            UpdateIncrement(this.numericUpDownHeight);

            if (chkBtnEditLastMaterial.Checked)
            {
                try
                {
                    // Setting RealWorldScale on the texture may change its width and height, so
                    // they are read back afterwards. A failure is only logged, and the handlers
                    // are still re-attached.
                    textureInfo.RealWorldScale = chkRealWorld.Checked;
                    numericUpDownWidth.Value = Convert.ToDecimal(textureInfo.Width);
                    numericUpDownHeight.Value = Convert.ToDecimal(textureInfo.Height);
                }
                catch (Exception ex) { Logging.Instance.Error(ex, $"Edit Material {textureInfo}"); }
            }
            else
            {
                // In default mode the flag is saved first, and the stored sizes are then shown in
                // the new unit mode unchanged.
                Setting.Properties.MergeOptions.UseRealWorld = chkRealWorld.Checked;
                numericUpDownWidth.Value = Convert.ToDecimal(Setting.Properties.MergeOptions.BitmapWidth);
                numericUpDownHeight.Value = Convert.ToDecimal(Setting.Properties.MergeOptions.BitmapHeight);
            }

            this.numericUpDownHeight.ValueChanged += HeightValueChanged;
            this.numericUpDownWidth.ValueChanged += WidthValueChanged;
        }

        /// <summary>
        /// World units step by 10, plain values by 1.
        /// </summary>
        private static void UpdateIncrement(DotnetMaxSpinner spinner)
        {
            if (spinner.UseWorldUnits) { spinner.Increment = 10; }
            else { spinner.Increment = 1; }
        }

        #endregion

        /// <summary>
        /// This runs once, on first parenting. It hooks teardown to the parent's handle being
        /// destroyed and starts the material browser notification.
        /// </summary>
        private void TexturesPanel_ParentChanged(object sender, EventArgs e)
        {
            // Removing itself first means a later reparenting does not add the hooks a second
            // time. Parent is expected to be set when this first runs.
            this.ParentChanged -= TexturesPanel_ParentChanged;
            this.Parent.HandleDestroyed += Parent_HandleDestroyed;
            // Shows the saved default again once parented, in case it changed after construction.
            this.SetDefaultMaterialComboBox.Text = Setting.MergeOptions.DefaultMaterial;
            MaxNotifications.Instance.StartCallBack(NotificationCode.MaterialBrowserWindowOpened);
            MaxNotifications.Instance.Disposing += Instance_Disposing;
            // Material changes from here on reset an invalid default and re-arm the list rebuild.
            PluginManager.Instance.MaterialsChanged += this.PluginManager_MaterialsChanged;
        }

        /// <summary>
        /// The FilePostOpen unhook and the notification stop are skipped once MaxNotifications is
        /// disposed.
        /// </summary>
        private void Parent_HandleDestroyed(object sender, EventArgs e)
        {
            // Tears down the hooks added by the constructor and by TexturesPanel_ParentChanged
            // once the parent's window handle is gone.
            MaxScript.CreateTexture -= CommonProperties_CreateTexture;
            PluginManager.Instance.MaterialsChanged -= this.PluginManager_MaterialsChanged;
            UnSubscribeMaxNotificationListener();
        }

        /// <summary>
        /// Runs when the notification service itself is disposed, which makes this the second path
        /// into UnSubscribeMaxNotificationListener besides Parent_HandleDestroyed.
        /// </summary>
        private void Instance_Disposing(object sender, EventArgs e)
        {
            MaxNotifications.Instance.Disposing -= Instance_Disposing;
            UnSubscribeMaxNotificationListener();
        }

        /// <summary>
        /// Can run twice, once per teardown path. Both steps are skipped once the notification
        /// service reports it is disposed.
        /// </summary>
        private void UnSubscribeMaxNotificationListener()
        {
            if (MaxNotifications.IsDisposed != true)
            {
                MaxOps.Scene.FilePostOpen -= CommonProperties_NotFoundTexture;
                MaxNotifications.Instance.StopCallBack(NotificationCode.MaterialBrowserWindowOpened);
            }
        }

        #region ICategoryType Implementations

        /// <summary>
        /// Explicit interface member that maps the category's visibility onto the control's own
        /// Visible property.
        /// </summary>
        bool ICategoryType.Visible { get => Visible; set => Visible = value; }

        #endregion

    }
}
