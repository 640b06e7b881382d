/*
 * Keeps the material merge options of one plugin's configuration in step with the panel's
 * controls. The constructor first copies the stored values into the controls and only then
 * attaches the change handlers, so loading never writes back into the configuration. After that,
 * each handler writes its control's new state straight into Setting.MergeOptions. Five radio
 * buttons map to MaterialMerge values through MergeOptionButtons, which is used for lookups in
 * both directions. The texture map group holds an override switch, width and height spinners, a
 * proportion lock and a world-units mode, and several handlers are detached for a while so that
 * changes made by code are not written back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Prinotix;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Manager.Localization.Properties;
using RadioButton = Prinotix.Forms.RadioButton;

namespace Prinotix.Manager.Controls
{
    using Prinotix.Manager.Localization.Properties;
	public sealed partial class MaterialsPanel : UserControl, ICategoryType
	{
	    /// <summary>
	    /// Plugin whose configuration backs every control; Setting looks the configuration up again
	    /// on each access.
	    /// </summary>
	    private readonly Prinotix.Product.Plugin _plugin;

		public MaterialsPanel(Prinotix.Product.Plugin plugin)
		{
		    this._plugin = plugin;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			ApplyLocalization();

			// In designer mode the panel stops after localization, so the configuration is never
			// touched.
			if(CustomControls.IsInDesignMode()) return;
			this.groupBoxTextureMap.SendToBack();
		    // A stored option that has no button is replaced by AskUser, and that new value is
		    // written back into the configuration.
		    var optionButton = MergeOptionButton(Setting.MergeOptions.MaterialMerge);
		    if (optionButton == null)
		    {
		        Setting.MergeOptions.MaterialMerge = MaterialMerge.AskUser;
		        optionButton = MergeOptionButton(MaterialMerge.AskUser);
		    }
            // Set before any handler is attached, so checking the button does not write to
            // Setting.
            optionButton.Checked = true;

		    this.chkSaveBitmaps.Checked = Setting.MergeOptions.SaveBitmapsWithMaterials;
		    this.chkApplyModifiers.Checked = Setting.MergeOptions.UseModifiers;
		    // Only radio buttons among the group's children get the handler; the nested texture
		    // map group and its children are skipped.
		    foreach(var control in this.mat_default_settings_group.Controls)
		    {
		        if(control is RadioButton button)
		        {
		            button.CheckedChanged += MergeOptions_CheckedChanged;
		        }
		    }

            this.chkSaveBitmaps.CheckedChanged +=chkSaveBitmaps_CheckedChanged;
		    this.chkApplyModifiers.CheckedChanged += chkApplyModifiers_CheckedChanged;

		    //Mapping
		    chkRealWorld.Checked = Setting.MergeOptions.OverrideTexture.UseRealWorld;
		    chkProportion.Checked = Setting.MergeOptions.OverrideTexture.BitmapProportions;
		    // Height is read-only while proportions are locked, because WidthValueChanged then
		    // works it out.
		    numericUpDownHeight.Enabled = !chkProportion.Checked;
		    numericUpDownWidth.UseWorldUnits = chkRealWorld.Checked;
		    numericUpDownHeight.UseWorldUnits = chkRealWorld.Checked;
		    numericUpDownWidth.Value = Convert.ToDecimal(Setting.MergeOptions.OverrideTexture.BitmapWidth);
		    numericUpDownHeight.Value = Convert.ToDecimal(Setting.MergeOptions.OverrideTexture.BitmapHeight);
		    checkBoxOverrideMappingSize.Checked = Setting.MergeOptions.OverrideTexture.Enable;
		    // Called directly so that the texture controls are enabled or disabled to match the
		    // stored Enable flag; it also writes the same flag back.
		    checkBoxOverrideMappingSize_CheckedChanged(checkBoxOverrideMappingSize, EventArgs.Empty);

            // Attached after the spinners are loaded, so the loading above does not run these
            // handlers.
            numericUpDownHeight.ValueChanged += HeightValueChanged;
		    numericUpDownWidth.ValueChanged += WidthValueChanged;
		    chkRealWorld.CheckedChanged += RealWorld_CheckedChanged;
		    chkProportion.CheckedChanged += Proportion_CheckedChanged;
		    // Run once to set the spinner increments for the current unit mode and reload the
		    // stored sizes with the value handlers detached.
		    RealWorld_CheckedChanged(chkRealWorld, EventArgs.Empty);

		    // Refreshes every caption and tooltip whenever the locale changes.
		    Resources.LocaleChanged += (s, e) => ApplyLocalization();
		}

		private void ApplyLocalization()
		{
		    this.mat_apply_group.Text = Resources.MaterialsPanel_MaterialOptionsColon;
		    this.chkApplyModifiers.Text = Resources.MaterialsPanel_RestoreWithModifiers;
		    this.chkSaveBitmaps.Text = Resources.MaterialsPanel_SaveCopyMaterialsWithBitmaps;
		    this.mat_default_settings_group.Text = Resources.ModelsPanel_MaterialMergeOptionsColon;
		    this.chkUseExistingMat.Text = Resources.ModelsPanel_UseSceneMaterial;
		    this.chkReplaceExistingMat.Text = Resources.ModelsPanel_UseMergedMaterial;
		    this.chkKeepNameNewMat.Text = Resources.MaterialsPanel_KeepName;
		    this.chkRenameNewMat.Text = Resources.ModelsPanel_AutoRenameMergedMaterial;
		    this.chkShowDialog.Text = Resources.MergeOptions_DisplayDialog;
		    this.toolTip1.SetToolTip(this.chkUseExistingMat, Resources.MaterialsPanel_UseSceneMaterialTooltip);
		    this.toolTip1.SetToolTip(this.chkReplaceExistingMat, Resources.MaterialsPanel_UseMergedMaterialTooltip);
		    this.toolTip1.SetToolTip(this.chkKeepNameNewMat, Resources.MaterialsPanel_KeepNameTooltip);
		    this.toolTip1.SetToolTip(this.chkRenameNewMat, Resources.MaterialsPanel_AutoRenameTooltip);
		    this.toolTip1.SetToolTip(this.chkShowDialog, Resources.MergeOptions_ShowDialogTooltip);
		    this.groupBoxTextureMap.Text = Resources.MaterialsPanel_TextureMap;
		    this.checkBoxOverrideMappingSize.Text = Resources.MaterialsPanel_OverrideMappingSizeColon;
		    this.chkProportion.Text = Resources.MaterialsPanel_ConstrainProportions;
		    this.chkRealWorld.Text = Resources.MaterialsPanel_UseRealWorld;
		    this.label2.Text = Resources.ConvertImages_Height;
		    this.label1.Text = Resources.ConvertImages_Width;
		}

        /// <summary>
        /// Lists the five option and button pairs in a fixed order.
        /// </summary>
        private IEnumerable<KeyValuePair<MaterialMerge, RadioButton>> MergeOptionButtons
        {
            get
            {
                yield return new KeyValuePair<MaterialMerge, RadioButton>(MaterialMerge.UseSceneMaterial, this.chkUseExistingMat);
                yield return new KeyValuePair<MaterialMerge, RadioButton>(MaterialMerge.UseMergedMaterial, this.chkReplaceExistingMat);
                yield return new KeyValuePair<MaterialMerge, RadioButton>(MaterialMerge.KeepName, this.chkKeepNameNewMat);
                yield return new KeyValuePair<MaterialMerge, RadioButton>(MaterialMerge.AutoRename, this.chkRenameNewMat);
                yield return new KeyValuePair<MaterialMerge, RadioButton>(MaterialMerge.AskUser, this.chkShowDialog);
            }
        }

        /// <summary>
        /// Linear search; returns null when the option is not one of the five listed values.
        /// </summary>
        private RadioButton MergeOptionButton(MaterialMerge option)
        {
            foreach (var button in MergeOptionButtons)
            {
                if (button.Key == option) return button.Value;
            }
            return null;
        }

        /// <summary>
        /// Syncs the radio buttons with a configuration that may have changed elsewhere; it does
        /// nothing when the right button is already checked.
        /// </summary>
        public void ReloadOptions()
        {
            var button = MergeOptionButton(Setting.MergeOptions.MaterialMerge);
            if (button == null)
            {
                Setting.MergeOptions.MaterialMerge = MaterialMerge.AskUser;
                button = MergeOptionButton(MaterialMerge.AskUser);
            }
            if (button == null  || button.Checked) return;

            // Handlers are detached so that checking the button, and the unchecking of the
            // previous button that follows, do not run MergeOptions_CheckedChanged.
            foreach (var b in MergeOptionButtons)
            {
                b.Value.CheckedChanged -= MergeOptions_CheckedChanged;
            }
            button.Checked = true;
            foreach (var b in MergeOptionButtons)
            {
                b.Value.CheckedChanged += MergeOptions_CheckedChanged;
            }
        }

		/// <summary>
		/// Runs for both the button being unchecked and the one being checked; only the checked one
		/// records its option.
		/// </summary>
		private void MergeOptions_CheckedChanged(object sender, EventArgs e)
		{
			var button = (System.Windows.Forms.RadioButton)sender;
			if (!button.Checked) return;

            
            foreach (var pair in MergeOptionButtons)
            {
                if (pair.Value == button)
                {
                    Setting.MergeOptions.MaterialMerge = pair.Key;
                    return;
                }
            }
        }

	    private void chkSaveBitmaps_CheckedChanged(object sender, EventArgs e)
	    {
	        Setting.MergeOptions.SaveBitmapsWithMaterials = this.chkSaveBitmaps.Checked;
	    }

	    private void chkApplyModifiers_CheckedChanged(object sender, EventArgs e)
	    {
	        Setting.MergeOptions.UseModifiers = this.chkApplyModifiers.Checked;
	    }

	    public Configuration Setting
	    {
	        get
	        {
	            return PluginContext.Get(_plugin).Config;
	        }
	    }

	    public AssetCategory Type { get { return AssetCategory.Materials; } }

	    /// <summary>
	    /// A height whose absolute value is under 0.001 is stored as 1, for example 0.0004 becomes
	    /// 1, while the spinner keeps showing its own value.
	    /// </summary>
	    private void HeightValueChanged(object sender, EventArgs e)
	    {
	        var height = numericUpDownHeight.FloatValue;
	        if (Math.Abs(height) < 0.001)
	            height = 1;
            Setting.MergeOptions.OverrideTexture.BitmapHeight = height;
	    }

	    /// <summary>
	    /// With proportions locked, the new height is the new width times the stored height divided
	    /// by the stored width. The ratio is read before the new width is stored. For example, a
	    /// stored size of 100 by 50 and a new width of 200 give a ratio of 0.5 and a height of 100.
	    /// Setting the height spinner runs HeightValueChanged, which stores that height.
	    /// </summary>
	    private void WidthValueChanged(object sender, EventArgs e)
	    {
	        if(chkProportion.Checked)
	        {
	            // A width near zero is treated as 1 only for working out the height.
	            var width = numericUpDownWidth.FloatValue;
                if (Math.Abs(width) < 0.001)
                    width = 1;
	            var ratio = Setting.MergeOptions.OverrideTexture.BitmapHeight / Setting.MergeOptions.OverrideTexture.BitmapWidth;
	            var height = width * ratio;
                numericUpDownHeight.Value = Convert.ToDecimal(height);
	        }
	        Setting.MergeOptions.OverrideTexture.BitmapWidth = Convert.ToSingle(numericUpDownWidth.Value);
	    }

	    private void Proportion_CheckedChanged(object sender, EventArgs e)
	    {
	        Setting.MergeOptions.OverrideTexture.BitmapProportions = chkProportion.Checked;
	        numericUpDownHeight.Enabled = !chkProportion.Checked;
	    }

	    /// <summary>
	    /// Switches both spinners between world units and plain values, then reloads the stored
	    /// sizes into them. The value handlers are detached for the whole switch, so that the
	    /// reload is not written back to the configuration.
	    /// </summary>
	    private void RealWorld_CheckedChanged(object sender, EventArgs e)
	    {
	        //Disable while updating
	        this.numericUpDownHeight.ValueChanged -= HeightValueChanged;
	        this.numericUpDownWidth.ValueChanged -= WidthValueChanged;
	        numericUpDownWidth.UseWorldUnits = chkRealWorld.Checked;
	        numericUpDownHeight.UseWorldUnits = chkRealWorld.Checked;
	        UpdateIncrement(numericUpDownWidth);
	        UpdateIncrement(numericUpDownHeight);
	        Setting.MergeOptions.OverrideTexture.UseRealWorld = chkRealWorld.Checked;
	        numericUpDownWidth.Value = Convert.ToDecimal(Setting.MergeOptions.OverrideTexture.BitmapWidth);
	        numericUpDownHeight.Value = Convert.ToDecimal(Setting.MergeOptions.OverrideTexture.BitmapHeight);
            //Re-enable
	        this.numericUpDownHeight.ValueChanged += HeightValueChanged;
	        this.numericUpDownWidth.ValueChanged += WidthValueChanged;
	    }

	    /// <summary>
	    /// The step is 10 in world-units mode and 1 otherwise.
	    /// </summary>
	    private static void UpdateIncrement(DotnetMaxSpinner spinner)
	    {
	        if (spinner.UseWorldUnits)
	        {
	            spinner.Increment = 10;
	        }
	        else
	        {
	            spinner.Increment = 1;
	        }
	    }

	    /// <summary>
	    /// Enables or disables every child of the texture map group except this checkbox itself,
	    /// then stores the override flag.
	    /// </summary>
	    private void checkBoxOverrideMappingSize_CheckedChanged(object sender, EventArgs e)
	    {
	        var members = groupBoxTextureMap.Controls;
	        foreach (Control member in members)
	        {
	            if (member == checkBoxOverrideMappingSize) continue;
	            member.Enabled = checkBoxOverrideMappingSize.Checked;
	        }
	        Setting.MergeOptions.OverrideTexture.Enable = checkBoxOverrideMappingSize.Checked;
	    }


	    #region ICategoryType Members

	    /// <summary>
	    /// Explicit interface member that forwards to Control.Visible.
	    /// </summary>
	    bool ICategoryType.Visible
	    {
	      get { return this.Visible; }
	      set { this.Visible = value; }
	    }

	    #endregion

	}
}
