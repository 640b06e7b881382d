/*
 * Shows and edits the IES preview settings held in the plugin's configuration: brightness, zoom,
 * distance, exposure, render-or-diagram mode, color temperature and how lights are created. The
 * constructor copies the stored settings into the designer's controls first and only then
 * subscribes the handlers, so loading does not write settings back or raise events. After that,
 * most edits go through RendSettingsChanged, which picks the setting from the sender, stores it
 * and raises IesRenderSettingsChanged for listeners outside this control. The Kelvin spin box and
 * the color slider mirror each other, and each side briefly detaches handlers while it updates the
 * other so the two do not call each other in a loop.
 */
using Prinotix.Configuration;
using Prinotix.Drawing;
using Prinotix.Forms;
using Prinotix.Manager.Controls;
using Prinotix.Manager.Localization.Properties;
using Prinotix.MaxOps;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Prinotix.Manager.Controls
{
    using Settings = Prinotix.Configuration.Settings;
    public sealed partial class IesPanel : UserControl, ICategoryType
    {
        /// <summary>
        /// Scale between the double settings and the integer track bar positions: a stored 1.25
        /// becomes position 125, and the 1..500 slider range covers 0.01 to 5.0.
        /// </summary>
        private const double DEFAULT_MULTIPLY = 100.0;

        /// <summary>
        /// Used only to look up the plugin's configuration on every access to Setting.
        /// </summary>
        private readonly Prinotix.Product.Plugin _plugin;

        public IesPanel(Prinotix.Product.Plugin plugin)
        {
            _plugin = plugin;
            InitializeComponent();
            ApplyLocalization();

            // In the designer there is no plugin configuration to read, so the control stops after
            // building and labeling its controls.
            if (CustomControls.IsInDesignMode())
                return;

            this.IESbyRenderer.Checked = Setting.MergeOptions.UseIESbyRenderer;
            // The two radio buttons share a group box, so this keeps exactly one of them checked
            // on load.
            this.UsePhotometricLight.Checked = !this.IESbyRenderer.Checked;

            this.trackBarZoom.Value = (int)(Setting.IesSettings.Zoom * DEFAULT_MULTIPLY);
            this.trackBarDistance.Value = (int)(Setting.IesSettings.Distance * DEFAULT_MULTIPLY);
            this.trackBarBrightness.Value = (int)(Setting.IesSettings.Brightness * DEFAULT_MULTIPLY);
            this.checkBoxExplosive.Checked = Setting.IesSettings.Exposive;
            this.rbtnDiagramm.Checked = Setting.IesSettings.RenderDiagramm;
            this.rbtnRender.Checked = !this.rbtnDiagramm.Checked;

            // Clamped twice because the ranges differ: the spin box allows up to 65500 but the
            // slider only 250..25000. A stored 30000 shows 30000 in the spin box, puts the slider
            // at 25000, and the swatch uses 30000.
            int kelvin = ClampTemperature(Setting.IesSettings.Kelvin,
                (int)this.numericUpDownKelvin.Minimum,
                (int)this.numericUpDownKelvin.Maximum);
            this.numericUpDownKelvin.Value = kelvin;

            this.trackBarColor.Value = ClampTemperature(kelvin, this.trackBarColor.Minimum, this.trackBarColor.Maximum);
            this.panelColorBox.Color = ColorTemperature.ToRgb(kelvin);
            this.ControlsEnabled();

            // Handlers are attached only after every control has its loaded value, so none of the
            // assignments above fire them.
            this.IESbyRenderer.CheckedChanged += new EventHandler(this.UseIESbyRenderer_CheckedChanged);
            this.trackBarZoom.ValueChanged += new EventHandler(this.RendSettingsChanged);
            this.trackBarDistance.ValueChanged += new EventHandler(this.RendSettingsChanged);
            this.trackBarBrightness.ValueChanged += new EventHandler(this.RendSettingsChanged);
            this.checkBoxExplosive.CheckedChanged += new EventHandler(this.RendSettingsChanged);
            this.rbtnRender.CheckedChanged += new EventHandler(this.rbtnRender_CheckedChanged);
            this.rbtnDiagramm.CheckedChanged += new EventHandler(this.rbtnRender_CheckedChanged);
            this.trackBarBrightness.MouseUp += new MouseEventHandler(this.trackBar_MouseUp);
            this.trackBarDistance.MouseUp += new MouseEventHandler(this.trackBar_MouseUp);
            this.trackBarZoom.MouseUp += new MouseEventHandler(this.trackBar_MouseUp);
            this.trackBarColor.MouseUp += new MouseEventHandler(this.trackBar_MouseUp);
            // Attached before trackBarColor_ValueChanged, so on a slider move the setting is
            // stored first and the spin box and swatch are updated afterwards.
            this.trackBarColor.ValueChanged += new EventHandler(this.RendSettingsChanged);
            this.trackBarColor.ValueChanged += new EventHandler(this.trackBarColor_ValueChanged);
            this.numericUpDownKelvin.ValueChanged += new EventHandler(this.RendSettingsChanged);
            this.buttonApplyColorTemperature.Click += new EventHandler(this.buttonApplyColorTemperature_Click);
            this.panelColorGradient.Paint += new PaintEventHandler(this.panelColorGradient_Paint);

            this.trackBarBrightness.Parent.BackColorChanged += new EventHandler(this.Parent_BackColorChanged);
            this.trackBarDistance.Parent.BackColorChanged += new EventHandler(this.Parent_BackColorChanged);
            this.trackBarZoom.Parent.BackColorChanged += new EventHandler(this.Parent_BackColorChanged);
            this.trackBarColor.Parent.BackColorChanged += new EventHandler(this.Parent_BackColorChanged);
            this.numericUpDownKelvin.BindToTarget();

            // Runs again whenever the locale changes, so every text set here follows the current
            // language.
            Localization.Properties.Resources.LocaleChanged += (s, e) => ApplyLocalization();
        }

        private void ApplyLocalization()
        {
            this.groupBoxRenderSettings.Text = Localization.Properties.Resources.IesRender_RenderSettings;
            this.label1.Text = Localization.Properties.Resources.IesRender_Brightness;
            this.label2.Text = Localization.Properties.Resources.IesRender_Zoom;
            this.label3.Text = Localization.Properties.Resources.IesRender_Distance;
            this.rbtnDiagramm.Text = Localization.Properties.Resources.IesRender_Diagramm;
            this.rbtnRender.Text = Localization.Properties.Resources.IesRender_Render;
            this.checkBoxExplosive.Text = Localization.Properties.Resources.IesRender_Explosive;

            this.groupBoxColorTemperature.Text = Localization.Properties.Resources.IesPanel_ColorTemperature;
            this.buttonApplyColorTemperature.Text = Localization.Properties.Resources.IesPanel_ApplyToSelectedLights;
            this.labelKelvin.Text = Localization.Properties.Resources.IesRender_Kelvin;

            this.groupBoxCreateLight.Text = Localization.Properties.Resources.IesPanel_CreateLight;
            this.IESbyRenderer.Text = Localization.Properties.Resources.IesPanel_AutoByRenderer;
            this.UsePhotometricLight.Text = Localization.Properties.Resources.IesPanel_StandardPhotometricLight;
        }

        /// <summary>
        /// Copies the parent's background onto all four sliders with alpha forced to 255, so they
        /// get an opaque version of the parent's color. Nothing happens before the parent's window
        /// handle exists.
        /// </summary>
        private void Parent_BackColorChanged(object sender, EventArgs e)
        {
            var parentControl = (Control)sender;

            if (!parentControl.IsHandleCreated)
                return;

            var parentColor = Color.FromArgb(255, parentControl.BackColor);
            this.trackBarBrightness.BackColor = parentColor;
            this.trackBarDistance.BackColor = parentColor;
            this.trackBarZoom.BackColor = parentColor;
            this.trackBarColor.BackColor = parentColor;
        }

        /// <summary>
        /// The spin box's RendSettingsChanged handler is detached while its value is set, otherwise
        /// the Kelvin branch would push the value back into this slider and store the setting a
        /// second time. Removing a new delegate works because delegates compare by target and
        /// method.
        /// </summary>
        private void trackBarColor_ValueChanged(object sender, EventArgs e)
        {
            this.numericUpDownKelvin.ValueChanged -= new EventHandler(this.RendSettingsChanged);
            this.numericUpDownKelvin.Value = trackBarColor.Value;
            this.numericUpDownKelvin.ValueChanged += new EventHandler(this.RendSettingsChanged);
            this.panelColorBox.Color = ColorTemperature.ToRgb(trackBarColor.Value);
        }

        /// <summary>
        /// Sends the swatch color and the Kelvin number to the host as one command. If the control
        /// is not on a form yet, FindForm returns null and nothing is sent.
        /// </summary>
        private void buttonApplyColorTemperature_Click(object sender, EventArgs e)
        {
            var form = FindForm();
            if (form != null)
            {
                var data = new object[] { this.panelColorBox.Color, (int)this.numericUpDownKelvin.Value };
                MaxScript.OnMaxScriptCommand(form, MaxScriptCommands.SetLightColorTemperature, data);
            }
        }

        private void panelColorGradient_Paint(object sender, PaintEventArgs e)
        {
            DrawKelvinGradient(e.Graphics, trackBarColor, panelColorGradient.Height);
        }

        /// <summary>
        /// Fills the panel with one horizontal gradient band per 1000 K of the slider's range,
        /// starting 5 px in. For 250..25000 and a 211 px slider: bandWidth = 201 / 24.75 ≈ 8.12,
        /// the loop runs for 250, 1250, … 24250, and that gives 25 bands about 203 px wide in
        /// total. Each band goes from the color of its start value to the color of the value 1000 K
        /// higher.
        /// </summary>
        private static void DrawKelvinGradient(Graphics gfs, System.Windows.Forms.TrackBar trackBar, int height)
        {
            float bandWidth = (trackBar.Width - 10) / ((trackBar.Maximum - trackBar.Minimum) / 1000f);
            float x = 5f;

            for (int index = trackBar.Minimum; index < trackBar.Maximum; index += 1000)
            {
                using (var linearGradientBrush = new LinearGradientBrush(new RectangleF(x, 0.0f, bandWidth, height),
                    ColorTemperature.ToRgb(index), ColorTemperature.ToRgb(index + 1000), LinearGradientMode.Horizontal))
                {
                    gfs.FillRectangle(linearGradientBrush, x, 0.0f, bandWidth, height);
                    x += bandWidth;
                }
            }
        }

        public event EventHandler IesRenderSettingsChanged;

        /// <summary>
        /// Only this button is subscribed. Switching to UsePhotometricLight unchecks it and still
        /// lands here, storing false.
        /// </summary>
        private void UseIESbyRenderer_CheckedChanged(object sender, EventArgs e)
        {
            Setting.MergeOptions.UseIESbyRenderer = this.IESbyRenderer.Checked;
        }

        public Configuration Setting
        {
            // Read again on every access, with no local cache, so it always reflects the plugin's
            // current configuration object.
            get { return PluginContext.Get(_plugin).Config; }
        }

        public AssetCategory Type
        {
            get { return AssetCategory.IES; }
        }

        bool ICategoryType.Visible
        {
            get { return this.Visible; }
            set { this.Visible = value; }
        }

        public void ReloadOptions() { }

        /// <summary>
        /// Picks which setting to store by checking which control sent the event, dividing slider
        /// positions by 100 (a brightness slider at 150 stores 1.5). Kelvin changes do not raise
        /// IesRenderSettingsChanged while diagram mode is on. Every other branch, and a sender that
        /// matches none, falls through to raise it.
        /// </summary>
        private void RendSettingsChanged(object sender, EventArgs e)
        {
            if (sender.Equals(this.trackBarBrightness))
            {
                Setting.IesSettings.Brightness = this.trackBarBrightness.Value / DEFAULT_MULTIPLY;
            }
            else if (sender.Equals(this.trackBarDistance))
            {
                Setting.IesSettings.Distance = this.trackBarDistance.Value / DEFAULT_MULTIPLY;
            }
            else if (sender.Equals(this.trackBarZoom))
            {
                Setting.IesSettings.Zoom = this.trackBarZoom.Value / DEFAULT_MULTIPLY;
            }
            else if (sender.Equals(this.numericUpDownKelvin))
            {
                var intValue = (int)this.numericUpDownKelvin.Value;
                Setting.IesSettings.Kelvin = intValue;
                // Both slider handlers are detached so setting the slider here neither stores
                // Kelvin again nor writes back into the spin box.
                this.trackBarColor.ValueChanged -= new EventHandler(this.trackBarColor_ValueChanged);
                this.trackBarColor.ValueChanged -= new EventHandler(this.RendSettingsChanged);
                // Clamping keeps the slider within its 250..25000 range. A spin box value of 40000
                // stores 40000 and colors the swatch from 40000, while the slider rests at 25000.
                this.trackBarColor.Value = ClampTemperature(intValue, this.trackBarColor.Minimum, this.trackBarColor.Maximum);
                this.trackBarColor.ValueChanged += new EventHandler(this.RendSettingsChanged);
                this.trackBarColor.ValueChanged += new EventHandler(this.trackBarColor_ValueChanged);
                this.panelColorBox.Color = ColorTemperature.ToRgb(intValue);
                if (this.rbtnDiagramm.Checked)
                    return;
            }
            else if (sender.Equals(this.trackBarColor))
            {
                Setting.IesSettings.Kelvin = this.trackBarColor.Value;
                if (this.rbtnDiagramm.Checked)
                    return;
            }
            else if (sender.Equals(this.checkBoxExplosive))
            {
                Setting.IesSettings.Exposive = this.checkBoxExplosive.Checked;
            }
            else if (sender.Equals(this.rbtnRender) || sender.Equals(this.rbtnDiagramm))
            {
                Setting.IesSettings.RenderDiagramm = this.rbtnDiagramm.Checked;
            }

            IesRenderSettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Moves the chosen slider to its default and then calls RendSettingsChanged directly. The
        /// direct call stores the setting and raises the event even when the slider already sits at
        /// the default and ValueChanged would not fire. When the value does change, the handler
        /// therefore runs twice.
        /// </summary>
        private void buttonReset_Click(object sender, EventArgs e)
        {
            if (sender.Equals(this.buttonResetBrightness))
            {
                var value = (int)(Settings.IESClass.DefaultBrightness * DEFAULT_MULTIPLY);
                this.trackBarBrightness.Value = value;
                RendSettingsChanged(this.trackBarBrightness, e);
            }
            else if (sender.Equals(this.buttonResetDistance))
            {
                var value = (int)(Settings.IESClass.DefaultDistance * DEFAULT_MULTIPLY);
                this.trackBarDistance.Value = value;
                RendSettingsChanged(this.trackBarDistance, e);
            }
            else if (sender.Equals(this.buttonResetZoom))
            {
                var value = (int)(Settings.IESClass.DefaultZoom * DEFAULT_MULTIPLY);
                this.trackBarZoom.Value = value;
                RendSettingsChanged(this.trackBarZoom, e);
            }
        }

        /// <summary>
        /// A right click on a slider resets it. For brightness, distance and zoom this goes through
        /// the matching reset button's logic. The color slider is set directly, and its
        /// ValueChanged handlers then store Kelvin and update the spin box and swatch.
        /// </summary>
        private void trackBar_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                var trackBar = (Prinotix.Forms.TrackBar)sender;
                if (sender.Equals(this.trackBarBrightness))
                {
                    buttonReset_Click(this.buttonResetBrightness, EventArgs.Empty);
                }
                else if (sender.Equals(this.trackBarDistance))
                {
                    buttonReset_Click(this.buttonResetDistance, EventArgs.Empty);
                }
                else if (sender.Equals(this.trackBarZoom))
                {
                    buttonReset_Click(this.buttonResetZoom, EventArgs.Empty);
                }
                else if (sender.Equals(this.trackBarColor))
                {
                    trackBar.Value = Settings.IESClass.DefaultKelvin;
                }
                else
                {
                    trackBar.Value = 0;
                }
            }
        }

        /// <summary>
        /// In diagram mode, everything in the render settings group is disabled. Then the two mode
        /// radio buttons and every control above them are re-enabled, so the user can still switch
        /// back to render mode.
        /// </summary>
        private void ControlsEnabled()
        {
            if (this.rbtnDiagramm.Checked)
            {
                ControlsEnabled(this.groupBoxRenderSettings, false);
                EnableControls(this.rbtnRender);
                EnableControls(this.rbtnDiagramm);
            }
            else
            {
                ControlsEnabled(this.groupBoxRenderSettings, true);
            }
        }

        /// <summary>
        /// Sets the enabled state for children before the parent, all the way down the tree; with
        /// no second argument it disables.
        /// </summary>
        private static void ControlsEnabled(Control con, bool enable = false)
        {
            foreach (var more in con.Controls)
            {
                ControlsEnabled((Control)more, enable);
            }
            con.Enabled = enable;
        }

        /// <summary>
        /// Walks up the parent chain to the top, enabling each control on the way. This includes
        /// the panel, the group box, this control and its own ancestors.
        /// </summary>
        private static void EnableControls(Control con)
        {
            if (con != null)
            {
                con.Enabled = true;
                EnableControls(con.Parent);
            }
        }

        /// <summary>
        /// Both radio buttons raise CheckedChanged on a switch; the one being unchecked returns
        /// early, so the work runs once for the newly checked button.
        /// </summary>
        private void rbtnRender_CheckedChanged(object sender, EventArgs e)
        {
            if (!((System.Windows.Forms.RadioButton)sender).Checked)
                return;
            ControlsEnabled();
            RendSettingsChanged(sender, e);
        }

        /// <summary>
        /// Accepts a long so any stored temperature can be compared without overflow. For example,
        /// 100 with range 250..25000 gives 250, and 70000 gives 25000.
        /// </summary>
        private static int ClampTemperature(long x, int min, int max)
        {
            if (x < min)
                return min;
            return x > max ? max : (int)x;
        }
    }
}
