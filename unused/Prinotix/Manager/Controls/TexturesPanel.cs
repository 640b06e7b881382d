/*
 * Binds a settings panel to texture-size and material options, in two modes. Normally the
 * width/height spinners, real-world and proportion checkboxes and the default-material combo read
 * from and write to IniSetting. While the edit toggle is checked, the size controls instead edit
 * the last texture reported by MaxScript.CreateTexture, held in textureInfo. Handlers are often
 * detached while controls are filled in code so the loaded values are not written straight back.
 * Subscriptions to MaxScript, Scene, MaxNotifications and PluginManager are made in the
 * constructor and HandleCreated and removed in OnHandleDestroyed or when the notification service
 * is disposed.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Settings;
using Prinotix.MaxBindings;
using Prinotix.MaxBindings.Plugin;
using Prinotix.MaxOps;
using ManagedServices;
using Prinotix.Proxy;

namespace Prinotix.Manager.Controls
{
  using System.ComponentModel;
  using TreeViewType = Prinotix.Forms.ShellControls.TreeViewType;



  public sealed partial class TexturesPanel : UserControl, ICategoryType
  {
    /// <summary>
    /// Last texture reported by CreateTexture; null when none is tracked. Edit mode is only allowed
    /// while it is non-null with BitmapTextureHandle of at least 1.
    /// </summary>
    TextureInfo textureInfo;
    /// <summary>
    /// Sentinel appended as the last combo item; choosing it opens the template dialog instead of
    /// being stored as the default material.
    /// </summary>
    internal const string EDIT_MAT_TEMPLATE = "Add/Edit Templates";

    public TexturesPanel(IniSetting iniSetting)
    {
      // Set before InitializeComponent, because everything after the design-mode check reads it.
      IniSetting = iniSetting;
      InitializeComponent();
      if (CustomControls.IsInDesignMode())
        return;
      
      //mergeOptions
      var mergeOption = (int)IniSetting.MaterialMerge;
      // Radio index must equal the MaterialMerge value. An out-of-range stored value is clamped to
      // the last radio and saved back, e.g. 3 radios and a stored value of 5 give index 2.
      if (mat_default_settings_group.Controls.Count <= mergeOption) 
      {
        mergeOption = (mat_default_settings_group.Controls.Count - 1);
        IniSetting.MaterialMerge = (MaterialMerge)mergeOption;
      }

      var radio = mat_default_settings_group.Controls[mergeOption] as Prinotix.Forms.RadioButton;
      if (radio == null)
        throw new NullReferenceException("纹理合并的不正确选项");
      radio.Checked = true;
      // The foreach casts every control in the group, so the group must hold only these radios.
      foreach (Prinotix.Forms.RadioButton control in mat_default_settings_group.Controls)
        control.CheckedChanged += MergeOptions_CheckedChanged;

      // Controls are filled from the settings before their handlers are attached below, so this
      // initial load does not write anything back.
      chkRealWorld.Checked = IniSetting.UseRealWorld;
      chkProportion.Checked = IniSetting.BitmapProportions;
      numericUpDownHeight.Enabled = !chkProportion.Checked;
      numericUpDownWidth.UseWorldUnits = chkRealWorld.Checked;
      numericUpDownHeight.UseWorldUnits = chkRealWorld.Checked;
      numericUpDownWidth.Value = Convert.ToDecimal(IniSetting.BitmapWidth);
      numericUpDownHeight.Value = Convert.ToDecimal(IniSetting.BitmapHeight);
      SetDefaultMaterialComboBox.Items.Add(IniSetting.DefaultMaterial);
      SetDefaultMaterialComboBox.Text = IniSetting.DefaultMaterial;
      SetDefaultMaterialComboBox.IndexChanged += SetDefaultMaterialComboBox_IndexChanged;
      SetDefaultMaterialComboBox.DropDown.Opening += UpdateDiffuseMaterialsList;
      numericUpDownHeight.ValueChanged += HeightValueChanged;
      numericUpDownWidth.ValueChanged += WidthValueChanged;
      chkRealWorld.CheckedChanged += RealWorld_CheckedChanged;
      chkProportion.CheckedChanged += Proportion_CheckedChanged;
      try
      {
        var maxValue = MaxscriptSDK.ExecuteFloatMaxscriptQuery("units.decodeValue \"10000m\"");
        var minValue = MaxscriptSDK.ExecuteFloatMaxscriptQuery("units.decodeValue \"0.001m\"");
        maxTextureValue = Convert.ToDecimal(maxValue);
        minTextureValue = Convert.ToDecimal(minValue);
      }
      catch
      {
        this.maxTextureValue = 10000m;
        this.minTextureValue = 0.01m;
      }

      MaxScript.CreateTexture += CommonProperties_CreateTexture;
      Scene.FilePostOpen += CommonProperties_NotFoundTexture;
      chkBtnEditLastMaterial.CheckedChanged += chkBtnEditLastMaterial_CheckedChanged;
      textureInfo = null;
      this.HandleCreated += TexturesPanel_HandleCreated;
      // Called directly so the checkbox matches the current renderer before any RendererChanged
      // notification arrives.
      Instance_RendererChanged(MaxNotifications.Instance, EventArgs.Empty);
    }

    /// <summary>
    /// Read live from the current renderer on each access, so it follows renderer switches.
    /// </summary>
    private bool IsRealWorldSupport { get { return PluginManager.Renderer.CurrentRenderer.Texture.IsRealWorldSupport; } }

    private void Instance_RendererChanged(object sender, EventArgs e)
    {
      if (this.IsDisposed)
        return;
      if (!IsRealWorldSupport)
        chkRealWorld.Checked = false;
      chkRealWorld.Enabled = IsRealWorldSupport;
    }

    private void chkBtnEditLastMaterial_CheckedChanged(object sender, EventArgs e)
    {
      // Checking without a valid texture is undone. Setting Checked to false re-enters this
      // handler through its unchecked branch, which reloads the settings values.
      if (chkBtnEditLastMaterial.Checked)
        if (textureInfo == null || textureInfo.BitmapTextureHandle < 1)
        {
          chkBtnEditLastMaterial.Enabled = false;
          chkBtnEditLastMaterial.Checked = false;
          return;
        }

      // 使用材质模板修改材质时，禁用模板选择
      SetDefaultMaterialComboBox.Enabled = !chkBtnEditLastMaterial.Checked;
      // Detached so the values loaded below are not written into textureInfo or IniSetting by the
      // change handlers.
      numericUpDownHeight.ValueChanged -= HeightValueChanged;
      numericUpDownWidth.ValueChanged -= WidthValueChanged;
      chkRealWorld.CheckedChanged -= RealWorld_CheckedChanged;
      if (chkBtnEditLastMaterial.Checked)
      {
        if (textureInfo == null) return;
        // Edit mode takes the scale mode and size from the texture; the proportion checkbox is
        // left as it is.
        chkRealWorld.Checked = textureInfo.RealWorldScale;
        numericUpDownWidth.UseWorldUnits = chkRealWorld.Checked;
        numericUpDownHeight.UseWorldUnits = chkRealWorld.Checked;
        numericUpDownWidth.Value = Convert.ToDecimal(textureInfo.Width);
        numericUpDownHeight.Value = Convert.ToDecimal(textureInfo.Height);
      }
      else
      {
        chkRealWorld.Checked = IniSetting.UseRealWorld;
        chkProportion.Checked = IniSetting.BitmapProportions;
        numericUpDownHeight.Enabled = !chkProportion.Checked;
        numericUpDownWidth.UseWorldUnits = chkRealWorld.Checked;
        numericUpDownHeight.UseWorldUnits = chkRealWorld.Checked;
        numericUpDownWidth.Value = Convert.ToDecimal(IniSetting.BitmapWidth);
        numericUpDownHeight.Value = Convert.ToDecimal(IniSetting.BitmapHeight);
      }

      numericUpDownHeight.ValueChanged += HeightValueChanged;
      numericUpDownWidth.ValueChanged += WidthValueChanged;
      chkRealWorld.CheckedChanged += RealWorld_CheckedChanged;
    }

    void CommonProperties_CreateTexture(object sender, CreateTextureEventArgs e)
    {
      if (this.IsDisposed)
        return;
      // Detaches from the previous texture first, so a not-found notice from a texture that is no
      // longer tracked cannot clear the new one.
      if (textureInfo != null && textureInfo.Texture != null)
        textureInfo.Texture.NotFoundTexture -= CommonProperties_NotFoundTexture;
      textureInfo = e.TextureInfo;
      // Leaving edit mode makes the controls show the settings values again before the new texture
      // is tracked.
      if (chkBtnEditLastMaterial.Checked)
        chkBtnEditLastMaterial.Checked = false;
      chkBtnEditLastMaterial.Enabled = (textureInfo != null && textureInfo.BitmapTextureHandle != 0);
      if (textureInfo != null && textureInfo.BitmapTextureHandle > 0)
        textureInfo.Texture.NotFoundTexture += CommonProperties_NotFoundTexture;
    }

    /// <summary>
    /// Also subscribed to Scene.FilePostOpen, so opening a file drops the tracked texture and
    /// leaves edit mode.
    /// </summary>
    void CommonProperties_NotFoundTexture(object sender, EventArgs e)
    {
      if (this.IsDisposed)
        return;
      if (textureInfo != null && textureInfo.Texture != null)
        textureInfo.Texture.NotFoundTexture -= CommonProperties_NotFoundTexture;
      textureInfo = null;
      chkBtnEditLastMaterial.Checked = false;
      chkBtnEditLastMaterial.Enabled = false;
    }

    private void MergeOptions_CheckedChanged(object sender, EventArgs e)
    {
      var radio = (System.Windows.Forms.RadioButton)sender;
      // Both the cleared and the newly checked radio raise this; only the checked one stores its
      // index.
      if (!radio.Checked)
        return;

      var mergeOption = mat_default_settings_group.Controls.IndexOf(radio);
      IniSetting.MaterialMerge = (MaterialMerge)mergeOption;
    }

    private void UpdateDiffuseMaterialsList(object sender, CancelEventArgs e)
    {
      // Removes itself, so the list is rebuilt once and again only after
      // PluginManager_MaterialsChanged re-attaches it.
      SetDefaultMaterialComboBox.DropDown.Opening -= UpdateDiffuseMaterialsList;
      SetDefaultMaterialComboBox.TextChanged -= SetDefaultMaterialComboBox_IndexChanged;
      var defaultMaterial = IniSetting.DefaultMaterial;
      // A default that is no longer enabled falls back to "Default Material" and is saved.
      if (!(IniSetting.IsEnabledMaterial(defaultMaterial)))
      {
        defaultMaterial = IniSetting.DefaultMaterial = "Default Material";
      }
      MaxScript.OnMaxScriptCommand(this.FindForm(), MaxScriptCommands.UpdateMaterialProxiesName);

      // Builds the list as "Default Material", then the enabled materials in plugin order, then
      // the sentinel. For example, materials A (enabled) and B (disabled) give "Default Material",
      // A, EDIT_MAT_TEMPLATE.
      var materialDisplayNames = PluginManager.Instance.Materials.Select(mat => mat.DisplayName).ToList();
      materialDisplayNames.RemoveAll(mat => !IniSetting.IsEnabledMaterial(mat));
      materialDisplayNames.Insert(0, "Default Material");
      materialDisplayNames.Add(EDIT_MAT_TEMPLATE);
      SetDefaultMaterialComboBox.Items.Clear();
      SetDefaultMaterialComboBox.Items.AddRange(materialDisplayNames.ToArray());
      SetDefaultMaterialComboBox.Text = defaultMaterial;
      SetDefaultMaterialComboBox.TextChanged += SetDefaultMaterialComboBox_IndexChanged;
      // Leaves the drop-down free to open with the rebuilt items.
      e.Cancel = false;
    }

    private void SetDefaultMaterialComboBox_IndexChanged(object sender, EventArgs e)
    {
      // The sentinel is never stored. The template dialog opens and the text reverts to the saved
      // default, with the handler detached so the revert does not re-enter. Without a parent form
      // nothing happens and the sentinel text stays shown.
      if (SetDefaultMaterialComboBox.Text == EDIT_MAT_TEMPLATE)
      {
        var parentDialogHandle = FindForm();
        if (parentDialogHandle != null)
        {
          MaxScript.OnCreateDialog("TemplateMaterialRoll", (int)parentDialogHandle.Handle);
          SetDefaultMaterialComboBox.TextChanged -= SetDefaultMaterialComboBox_IndexChanged;
          SetDefaultMaterialComboBox.Text = IniSetting.DefaultMaterial;
          SetDefaultMaterialComboBox.TextChanged += SetDefaultMaterialComboBox_IndexChanged;
        }
      }
      else
      {
        IniSetting.DefaultMaterial = SetDefaultMaterialComboBox.Text;
      }
    }

    void PluginManager_MaterialsChanged(object sender, EventArgs e)
    {
      // Removing before adding keeps exactly one subscription, whether or not the list was already
      // rebuilt.
      SetDefaultMaterialComboBox.DropDown.Opening -= UpdateDiffuseMaterialsList;
      SetDefaultMaterialComboBox.DropDown.Opening += UpdateDiffuseMaterialsList;
      var defaultMaterial = IniSetting.DefaultMaterial;
      var mat = PluginManager.Material.GetDefaultMaterial(defaultMaterial);
      // Resets the default when it no longer resolves to a material with the same display name.
      if (mat == null || mat.DisplayName != defaultMaterial)
      {
        defaultMaterial = IniSetting.DefaultMaterial = "Default Material";
        SetDefaultMaterialComboBox.TextChanged -= SetDefaultMaterialComboBox_IndexChanged;
        SetDefaultMaterialComboBox.Text = defaultMaterial;
        SetDefaultMaterialComboBox.TextChanged += SetDefaultMaterialComboBox_IndexChanged;
      }
    }

    /// <summary>
    /// 初始化设置
    /// </summary>
    public IniSetting IniSetting { get; private set; }

    public TreeViewType Type { get { return TreeViewType.Textures; } }

    private void HeightValueChanged(object sender, EventArgs e)
    {
      // Values with magnitude under 0.001 are saved as 1, e.g. 0.0005 becomes 1. The spinner
      // itself is not changed.
      var value = numericUpDownHeight.FloatValue;
      if (Math.Abs(value) < 0.001)
        value = 1f;

      if (chkBtnEditLastMaterial.Checked)
      {
        textureInfo.Height = value;
      }
      else
      {
        IniSetting.BitmapHeight = value;
      }
    }

    private void WidthValueChanged(object sender, EventArgs e)
    {
      // Keeps the ratio by scaling height from the new width. In settings mode the ratio is the
      // stored height/width, e.g. 50/100 = 0.5, so a width of 80 gives a height of 40.
      if (chkProportion.Checked)
      {
        var value = numericUpDownWidth.FloatValue;
        if (Math.Abs(value) < 0.001)
          value = 1f;

        float p;
        if (chkBtnEditLastMaterial.Checked)
        {
          p = textureInfo.BitmapAspectRatio;
        }
        else
        {
          p = (IniSetting.BitmapHeight / IniSetting.BitmapWidth);
        }

        var result = value * p;
        // Setting Value runs HeightValueChanged, which stores height 40 before width 80 is stored
        // below. The ratio is therefore read from the old pair first.
        numericUpDownHeight.Value = Convert.ToDecimal(result);
      }

      if (chkBtnEditLastMaterial.Checked)
      {
        // Width is stored as entered; the near-zero guard above only affects the height
        // calculation.
        textureInfo.Width = Convert.ToSingle(numericUpDownWidth.Value);
      }
      else
      {
        IniSetting.BitmapWidth = Convert.ToSingle(numericUpDownWidth.Value);
      }
    }

    void Proportion_CheckedChanged(object sender, EventArgs e)
    {
      if (chkBtnEditLastMaterial.Checked)
      {
        // In edit mode, turning proportion on snaps height to width times the texture's aspect
        // ratio, clamped to ±10000. The flag is not saved to the settings in this mode.
        if (chkProportion.Checked)
        {
          var height = numericUpDownWidth.FloatValue * textureInfo.BitmapAspectRatio;
          if (height > 10000f)
            height = 10000f;
          if (height < -10000f)
            height = -10000f;
          numericUpDownHeight.Value = Convert.ToDecimal(height);
        }
      }
      else
      {
        // In settings mode only the flag is stored; height is recalculated on the next width
        // change.
        IniSetting.BitmapProportions = chkProportion.Checked;
      }
      // While proportion is on, height is only driven from width.
      numericUpDownHeight.Enabled = !chkProportion.Checked;
    }

    void RealWorld_CheckedChanged(object sender, EventArgs e)
    {
      // Unsupported renderers return here, so the forced uncheck in Instance_RendererChanged does
      // not overwrite IniSetting.UseRealWorld.
      if (!IsRealWorldSupport)
        return;
      numericUpDownHeight.ValueChanged -= HeightValueChanged;
      numericUpDownWidth.ValueChanged -= WidthValueChanged;
      numericUpDownWidth.UseWorldUnits = chkRealWorld.Checked;
      numericUpDownHeight.UseWorldUnits = chkRealWorld.Checked;
      if (chkBtnEditLastMaterial.Checked)
      {
        try
        {
          // The texture is switched first and its width and height are read back in the new unit
          // mode. A failure is logged and the handlers are still re-attached below.
          textureInfo.RealWorldScale = chkRealWorld.Checked;
          numericUpDownWidth.Value = Convert.ToDecimal(textureInfo.Width);
          numericUpDownHeight.Value = Convert.ToDecimal(textureInfo.Height);
        }
        catch (Exception er)
        {
          Logging.Instance.Error(er, "Edit Material " + textureInfo);
        }
      }
      else
      {
        IniSetting.UseRealWorld = chkRealWorld.Checked;
        // The stored size is reloaded so the spinners show it in the new unit mode.
        numericUpDownWidth.Value = Convert.ToDecimal(IniSetting.BitmapWidth);
        numericUpDownHeight.Value = Convert.ToDecimal(IniSetting.BitmapHeight);
      }
      numericUpDownHeight.ValueChanged += HeightValueChanged;
      numericUpDownWidth.ValueChanged += WidthValueChanged;
    }

    private void TexturesPanel_HandleCreated(object sender, EventArgs e)
    {
      SetDefaultMaterialComboBox.Text = IniSetting.DefaultMaterial;
      // Each subscription below is removed before it is added, so a recreated handle does not
      // leave duplicates.
      MaxNotifications.Instance.StartCallBack(NotificationCode.RendererChanged);
      MaxNotifications.Instance.RendererChanged -= Instance_RendererChanged;
      MaxNotifications.Instance.RendererChanged += Instance_RendererChanged;
      MaxNotifications.Instance.Disposing += Instance_Disposing;
      PluginManager.Instance.MaterialsChanged += PluginManager_MaterialsChanged;
    }

    protected override void OnHandleDestroyed(EventArgs e)
    {
      // Undoes the subscriptions made in the constructor and HandleCreated.
      MaxScript.CreateTexture -= CommonProperties_CreateTexture;
      PluginManager.Instance.MaterialsChanged -= PluginManager_MaterialsChanged;
      UnSubscribeMaxNotificationListener();
      base.OnHandleDestroyed(e);
    }

    void Instance_Disposing(object sender, EventArgs e)
    {
      // Runs when the notification service goes away, so this panel stops listening before that
      // instance is unusable.
      MaxNotifications.Instance.Disposing -= Instance_Disposing;
      UnSubscribeMaxNotificationListener();
    }

    private void UnSubscribeMaxNotificationListener()
    {
      // Guarded because this runs both from Instance_Disposing and from OnHandleDestroyed,
      // possibly after the service is gone.
      if (!MaxNotifications.IsDisposed)
      {
        MaxNotifications.Instance.RendererChanged -= Instance_RendererChanged;
        Scene.FilePostOpen -= CommonProperties_NotFoundTexture;
        MaxNotifications.Instance.StopCallBack(NotificationCode.RendererChanged);
      }
    }

    /// <summary>
    /// Explicit interface member passed straight through to Control.Visible.
    /// </summary>
    bool ICategoryType.Visible { get { return Visible; } set { Visible = value; } }
  }
}
