/*
 * Previews an IES light file inside a user control, either as a rendered light image or as a
 * diagram, with sliders for brightness, distance, zoom, rotation and colour temperature. When the
 * handle is created, saved values from an IESClass instance are copied into the controls, and only
 * afterwards are the change handlers attached. Update sets the file, and every later control
 * change, pan, zoom, resize or show funnels into UpdatePreviewIes. That method captures all inputs
 * in an IesRenderParameters snapshot and skips rendering when the snapshot matches the last one.
 * The shared _changing flag holds rendering back while several values are changed in one batch.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using static Prinotix.Configuration.Settings;
using Prinotix.Drawing;
using Prinotix.Manager.Thumbnail;
using Prinotix.Forms;

namespace Prinotix.Manager.AssetForms
{
    using Resources = Prinotix.Manager.Localization.Properties.Resources;

    public sealed partial class IesRenderForm : UserControl
    {
        /// <summary>
        /// Sliders hold real values scaled by this factor: brightness 1.25 is stored as 125 and
        /// read back as 125 / 100 = 1.25, so the designer range 1–500 covers 0.01–5.0, and zoom's
        /// 1–1000 covers 0.01–10.0.
        /// </summary>
        private const double DEFAULT_MULTIPLY = 100d;

        /// <summary>
        /// While true, UpdatePreviewIes returns at once and the Kelvin up-down ignores its own
        /// changes; it is set around batched updates and during rendering itself, so events raised
        /// meanwhile do not start a nested render.
        /// </summary>
        private bool _changing;
        private string _iesFile;
        /// <summary>
        /// Picture box height recorded at the last reset or accepted resize; SizeChanged scales
        /// _imageOffset against it, and a value of zero makes resizes be ignored.
        /// </summary>
        private double _prevImageSize;
        /// <summary>
        /// Pan offset passed to the renderer; it starts at half the image height on both axes and
        /// accumulates pan deltas.
        /// </summary>
        private Point _imageOffset;
        private readonly Color _defaultColor = Color.FromArgb(40, 40, 40);

        /// <summary>
        /// Slider values, already multiplied by 100, captured from the saved settings; a right
        /// click on the matching slider restores them.
        /// </summary>
        private int _defaultBrightness;
        private int _defaultDistance;
        private int _defaultZoom;
        /// <summary>
        /// Value restored by a right click on the colour slider; it equals the designer default of
        /// trackBarColor.
        /// </summary>
        private const int WHITE_COLOR_KELVIN = 6300;

        /// <summary>
        /// Inputs of the last rendered image, compared with a freshly built snapshot to skip
        /// identical renders; before the first render it is the all-default struct.
        /// </summary>
        private IesRenderParameters _lastRenderParameters;

        public IesRenderForm()
        {
            // Controls must exist before ApplyLocalization assigns their texts; loading settings
            // and attaching handlers wait for HandleCreated.
            InitializeComponent();
            ApplyLocalization();
            HandleCreated += IesRenderForm_HandleCreated;

            // Texts are reassigned each time the locale changes.
            Resources.LocaleChanged += (s, e) => ApplyLocalization();
        }

        private void ApplyLocalization()
        {
            groupBoxRenderSettings.Text = Resources.IesRender_RenderSettings;
            label10.Text = Resources.IesRender_RotateY;
            label9.Text = Resources.IesRender_RotateX;
            checkExposive.Text = Resources.IesRender_Explosive;
            label6.Text = Resources.IesRender_Distance;
            label7.Text = Resources.IesRender_Zoom;
            label8.Text = Resources.IesRender_Brightness;
            labelKelvin.Text = Resources.IesRender_Kelvin;
            rbtnDiagramm.Text = Resources.IesRender_Diagramm;
            rbtnRender.Text = Resources.IesRender_Render;
        }

        /// <summary>
        /// Values are assigned before any ValueChanged handler is attached, so loading the settings
        /// renders nothing. Saved values must fit the slider ranges after scaling (brightness and
        /// distance 0.01–5.0, zoom 0.01–10.0).
        /// </summary>
        private void IesRenderForm_HandleCreated(object sender, EventArgs e)
        {
            var settings = new IESClass();
            var brightness = settings.Brightness;
            var distance = settings.Distance;
            var zoom = settings.Zoom;
            var explosive = settings.Exposive;
            var kelvin = settings.Kelvin;

            panel3.AutoSize = false;
            trackBarBrightness.Value = (int)(brightness * DEFAULT_MULTIPLY);
            trackBarDistance.Value = (int)(distance * DEFAULT_MULTIPLY);
            trackBarZoom.Value = (int)(zoom * DEFAULT_MULTIPLY);

            _defaultBrightness = trackBarBrightness.Value;
            _defaultDistance = trackBarDistance.Value;
            _defaultZoom = trackBarZoom.Value;

            ResetZoomPan(zoom);

            checkExposive.Checked = explosive;

            // The up-down is given the slider's minimum of 1000 but keeps its own maximum of
            // 30000, while the slider stops at 15000; a saved 20000 K puts the slider at 15000 and
            // the up-down at 20000, and the colour box follows the saved value.
            numericUpDownKelvin.Minimum = trackBarColor.Minimum;
            trackBarColor.Value = kelvin > trackBarColor.Maximum ? trackBarColor.Maximum : kelvin;
            numericUpDownKelvin.Value = kelvin;
            panelColorBox.BackColor = ColorTemperature.ToRgb(kelvin);

            trackBarBrightness.ValueChanged += trackBar_ValueChanged;
            trackBarDistance.ValueChanged += trackBar_ValueChanged;
            trackBarZoom.ValueChanged += trackBarZoom_ValueChanged;
            trackBarRotateX.ValueChanged += trackBar_ValueChanged;
            trackBarRotateY.ValueChanged += trackBar_ValueChanged;
            checkExposive.CheckedChanged += checkExposive_CheckedChanged;
            trackBarColor.ValueChanged += trackBarColor_ValueChanged;
            trackBarBrightness.MouseUp += trackBar_MouseUp;
            trackBarDistance.MouseUp += trackBar_MouseUp;
            trackBarZoom.MouseUp += trackBar_MouseUp;
            trackBarRotateX.MouseUp += trackBar_MouseUp;
            trackBarRotateY.MouseUp += trackBar_MouseUp;
            trackBarColor.MouseUp += trackBar_MouseUp;
            numericUpDownKelvin.ValueChanged += numericUpDownKelvin_ValueChanged;
            pictureBox1.ZoomChanged += pictureBox1_Zoom;
            pictureBox1.Pan += pictureBox1_Pan;

            // HandleDestroyed releases the bitmap, and VisibleChanged triggers the first render
            // once the control is shown.
            HandleDestroyed += IesRenderForm_FormClosed;
            VisibleChanged += IesRenderForm_Shown;
            panelColorGradient.Paint += panelColorGradient_Paint;
        }

        /// <summary>
        /// Centres the pan offset: a height of 310 gives (155, 155). It records that height as the
        /// resize reference and passes the zoom to the picture box only, leaving trackBarZoom as it
        /// is.
        /// </summary>
        private void ResetZoomPan(double zoom)
        {
            var xPos = (int)(ImageSize / 2.0);
            var yPos = (int)(ImageSize / 2.0);
            _imageOffset = new Point(xPos, yPos);
            _prevImageSize = ImageSize;
            pictureBox1.UpdateZoom(zoom);
        }

        /// <summary>
        /// A null or blank path is ignored and the previous file stays loaded. The picture box zoom
        /// is reset to 1 while the zoom slider keeps its value.
        /// </summary>
        public void Update(string iesFile)
        {
            if (string.IsNullOrWhiteSpace(iesFile))
            {
                return;
            }

            // Layout changes below can raise SizeChanged; the flag blocks renders from those until
            // the single render at the end.
            _changing = true;
            ResetZoomPan(1);
            _iesFile = iesFile;
            Visible = true;

            // update PictureBox1
            SetBoundsCore(Bounds.X, Bounds.Y, Bounds.Width + 1, Bounds.Height, BoundsSpecified.Height);
            // Layout is resumed and forced so that ImageSize reflects the final picture box height
            // before UpdatePreviewIes uses it.
            ResumeLayout();
            PerformLayout();

            _changing = false;
            UpdatePreviewIes();
        }

        public void ShowControls()
        {
            panelControls.Show();
        }

        public void HideControls()
        {
            panelControls.Hide();
        }

        /// <summary>
        /// Setting Checked raises CheckedChanged, which switches the mode and renders again.
        /// </summary>
        public void ShowDiagram()
        {
            rbtnDiagramm.Checked = true;
        }

        public void ShowRender()
        {
            rbtnRender.Checked = true;
        }

        public bool HasImage()
        {
            return pictureBox1.Image != null;
        }

        /// <summary>
        /// With the image gone, the next UpdatePreviewIes cannot take the "no changes" shortcut,
        /// because that check requires an existing image.
        /// </summary>
        public void Clear()
        {
            pictureBox1.Image?.Dispose();
            pictureBox1.Image = null;
        }

        public Control PictureBoxArea
        {
            get
            {
                return pictureBox1;
            }
        }

        /// <summary>
        /// Keeps the up-down and the slider in step. A focused up-down holding a value above the
        /// slider maximum is not overwritten, so a typed 20000 survives while the slider sits at
        /// 15000. Colour box and render always use the up-down value. When IesRenderForm_Shown
        /// calls this with _changing set, only the colour box updates.
        /// </summary>
        private void trackBarColor_ValueChanged(object sender, EventArgs e)
        {
            if (numericUpDownKelvin.Value != trackBarColor.Value)
            {
                if (numericUpDownKelvin.Value <= trackBarColor.Maximum || !numericUpDownKelvin.Focused)
                {
                    numericUpDownKelvin.Value = trackBarColor.Value;
                }
            }

            var kelvin = (int)numericUpDownKelvin.Value;
            panelColorBox.BackColor = ColorTemperature.ToRgb(kelvin);
            UpdatePreviewIes();
        }

        private void panelColorGradient_Paint(object sender, PaintEventArgs e)
        {
            DrawKelvinGradient(e.Graphics, trackBarColor, panelColorGradient.Height);
        }

        /// <summary>
        /// Fills one horizontal gradient per 1000 K step, inset 5 px on each side to line up with
        /// the slider track. Width 270 over 1000–15000 gives 14 segments of (270 − 10) / 14 ≈ 18.57
        /// px each, from x = 5 to 265; the last segment ends at the Maximum colour.
        /// </summary>
        private static void DrawKelvinGradient(Graphics gfs, System.Windows.Forms.TrackBar trackBar, int height)
        {
            var interval = (trackBar.Width - 10) / ((trackBar.Maximum - trackBar.Minimum) / 1000.0f);
            var x = 5.0f;

            for (var i = trackBar.Minimum; i < trackBar.Maximum; i += 1000)
            {
                using (var brush = new System.Drawing.Drawing2D.LinearGradientBrush(new RectangleF(x, 0, interval, height),
                    ColorTemperature.ToRgb(i), ColorTemperature.ToRgb(i + 1000),
                    System.Drawing.Drawing2D.LinearGradientMode.Horizontal))
                {
                    gfs.FillRectangle(brush, x, 0, interval, height);
                    x += interval;
                }
            }
        }

        /// <summary>
        /// The new Value raises ValueChanged, so the preview follows the reset. Sliders not listed,
        /// such as the two rotation sliders, return to 0.
        /// </summary>
        private void trackBar_MouseUp(object sender, MouseEventArgs e)
        {
            // Right click resets the slider to its default value
            if (e.Button == MouseButtons.Right)
            {
                Prinotix.Forms.TrackBar trackBar = (Prinotix.Forms.TrackBar)sender;

                if (sender.Equals(trackBarBrightness))
                {
                    trackBar.Value = _defaultBrightness;
                }
                else if (sender.Equals(trackBarDistance))
                {
                    trackBar.Value = _defaultDistance;
                }
                else if (sender.Equals(trackBarZoom))
                {
                    trackBar.Value = _defaultZoom;
                }
                else if (sender.Equals(trackBarColor))
                {
                    trackBar.Value = WHITE_COLOR_KELVIN;
                }
                else
                {
                    trackBar.Value = 0;
                }
            }
        }

        /// <summary>
        /// Runs on every VisibleChanged. Hiding releases the bitmap. Showing detaches and then
        /// reattaches SizeChanged so repeated shows do not stack handlers, refreshes only the
        /// colour box under _changing, and then renders once.
        /// </summary>
        private void IesRenderForm_Shown(object sender, EventArgs e)
        {
            if (!Visible)
            {
                pictureBox1.Image?.Dispose();
                pictureBox1.Image = null;
                return;
            }

            SizeChanged -= IesRenderForm_SizeChanged;
            SizeChanged += IesRenderForm_SizeChanged;

            pictureBox1.BackColor = _defaultColor;

            _changing = true;
            trackBarColor_ValueChanged(trackBarColor, EventArgs.Empty);
            _changing = false;

            UpdatePreviewIes();
        }

        /// <summary>
        /// Subscribed to HandleDestroyed; it releases the current bitmap.
        /// </summary>
        private void IesRenderForm_FormClosed(object sender, EventArgs e)
        {
            pictureBox1.Image?.Dispose();
        }

        /// <summary>
        /// Pan only applies in render mode. The event location is added as a delta: an offset of
        /// (155, 155) panned by (10, −5) becomes (165, 150).
        /// </summary>
        private void pictureBox1_Pan(object sender, PanEventArgs e)
        {
            if (rbtnDiagramm.Checked)
            {
                return;
            }

            var x = _imageOffset.X;
            var y = _imageOffset.Y;

            _imageOffset = new Point((int)(x + e.Location.X), (int)(y + e.Location.Y));
            UpdatePreviewIes();
        }

        /// <summary>
        /// Zoom changed on the picture box is mirrored onto the slider, ×100, so 2.5 becomes 250;
        /// diagram mode ignores it.
        /// </summary>
        private void pictureBox1_Zoom(object sender, ZoomChangedEventArgs e)
        {
            if (rbtnDiagramm.Checked)
            {
                return;
            }

            trackBarZoom.SetValue((int)(e.Zoom * DEFAULT_MULTIPLY));
            UpdatePreviewIes();
        }

        /// <summary>
        /// Scales the pan offset by the ratio of the new height to the reference: from 300 to 450
        /// the scale is 1.5, so (150, 150) becomes (225, 225). A change under 2 px keeps the old
        /// reference and does not render.
        /// </summary>
        private void IesRenderForm_SizeChanged(object sender, EventArgs e)
        {
            if (_prevImageSize == 0.0 || pictureBox1.ClientRectangle.Height == 0)
            {
                return;
            }

            _changing = true;
            var scale = pictureBox1.ClientRectangle.Height / _prevImageSize;
            _imageOffset = new Point((int)(_imageOffset.X * scale), (int)(_imageOffset.Y * scale));

            if (Math.Abs(_prevImageSize - ImageSize) < 2.0)
            {
                _changing = false;
                return;
            }

            _prevImageSize = ImageSize;
            _changing = false;
            UpdatePreviewIes();
        }

        /// <summary>
        /// The renderer receives only the client height as its size; the width plays no part.
        /// </summary>
        private int ImageSize { get { return pictureBox1.ClientRectangle.Height; } }

        /// <summary>
        /// Snapshot of every input that affects the rendered bitmap, used only for the
        /// unchanged-input check in UpdatePreviewIes.
        /// </summary>
        private struct IesRenderParameters : IEquatable<IesRenderParameters>
        {
            public bool IsRenderMode { get; set; }
            public int ImageSize { get; set; }
            public double OffsetX { get; set; }
            public double OffsetY { get; set; }
            public double Intensity { get; set; }
            public double Distance { get; set; }
            public double Zoom { get; set; }
            public bool IsExposive { get; set; }
            public double XAngle { get; set; }
            public double YAngle { get; set; }
            public double ZAngle { get; set; }
            public int Kelvin { get; set; }
            public string IesFilePath { get; set; }

            public IesRenderParameters(
                bool isRenderMode,
                int imageSize,
                double offsetX,
                double offsetY,
                double intensity,
                double distance,
                double zoom,
                bool isExposive,
                double xAngle,
                double yAngle,
                double zAngle,
                int kelvin,
                string iesFilePath)
            {
                IsRenderMode = isRenderMode;
                ImageSize = imageSize;
                OffsetX = offsetX;
                OffsetY = offsetY;
                Intensity = intensity;
                Distance = distance;
                Zoom = zoom;
                IsExposive = isExposive;
                XAngle = xAngle;
                YAngle = yAngle;
                ZAngle = zAngle;
                Kelvin = kelvin;
                IesFilePath = iesFilePath;
            }

            /// <summary>
            /// Integer fields, booleans and Kelvin must match exactly, doubles only to within
            /// 0.001, and the file path is compared ordinally, ignoring case.
            /// </summary>
            public bool Equals(IesRenderParameters other)
            {
                return IsRenderMode == other.IsRenderMode
                    && ImageSize.Equals(other.ImageSize)
                    && Math.Abs(OffsetX - other.OffsetX) < 0.001f
                    && Math.Abs(OffsetY - other.OffsetY) < 0.001f
                    && Math.Abs(Intensity - other.Intensity) < 0.001f
                    && Math.Abs(Distance - other.Distance) < 0.001f
                    && Math.Abs(Zoom - other.Zoom) < 0.001
                    && IsExposive == other.IsExposive
                    && Math.Abs(XAngle - other.XAngle) < 0.001f
                    && Math.Abs(YAngle - other.YAngle) < 0.001f
                    && Math.Abs(ZAngle - other.ZAngle) < 0.001f
                    && Kelvin == other.Kelvin
                    && String.Equals(IesFilePath, other.IesFilePath, StringComparison.OrdinalIgnoreCase);
            }

            public override bool Equals(object obj)
            {
                return obj is IesRenderParameters other && Equals(other);
            }

            /// <summary>
            /// Combines field hashes with the 17/23 scheme; unchecked lets the multiplication wrap
            /// on overflow instead of throwing.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    int result = 17;
                    result = (result * 23) + IsRenderMode.GetHashCode();
                    result = (result * 23) + ImageSize.GetHashCode();
                    result = (result * 23) + OffsetX.GetHashCode();
                    result = (result * 23) + OffsetY.GetHashCode();
                    result = (result * 23) + Intensity.GetHashCode();
                    result = (result * 23) + Distance.GetHashCode();
                    result = (result * 23) + Zoom.GetHashCode();
                    result = (result * 23) + IsExposive.GetHashCode();
                    result = (result * 23) + XAngle.GetHashCode();
                    result = (result * 23) + YAngle.GetHashCode();
                    result = (result * 23) + ZAngle.GetHashCode();
                    result = (result * 23) + Kelvin.GetHashCode();
                    result = (result * 23) + (IesFilePath?.GetHashCode() ?? 0);
                    return result;
                }
            }

            public static bool operator ==(IesRenderParameters left, IesRenderParameters right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(IesRenderParameters left, IesRenderParameters right)
            {
                return !left.Equals(right);
            }
        }

        /// <summary>
        /// Returns without work while a batch or render is running or when no file is set. A cached
        /// image is reused only when it exists, the new snapshot equals the last one, and its
        /// height equals the stored ImageSize. Otherwise a new bitmap is produced for the selected
        /// mode.
        /// </summary>
        private void UpdatePreviewIes()
        {
            if (_changing)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(_iesFile))
            {
                return;
            }

            _changing = true;
            Bitmap bitmap = null;

            // Render mode: slider values are divided by 100, the rotation sliders give degrees in
            // the range −180 to 180, and the Z angle is always 0.
            if (rbtnRender.Checked)
            {
                var intensity = trackBarBrightness.Value / DEFAULT_MULTIPLY;
                var distance = trackBarDistance.Value / DEFAULT_MULTIPLY;
                var zoom = trackBarZoom.Value / DEFAULT_MULTIPLY;
                var xAngle = (double)(trackBarRotateX.Value);
                var yAngle = (double)(trackBarRotateY.Value);
                var imageSize = ImageSize;

                var parameters = new IesRenderParameters(
                    rbtnRender.Checked,
                    imageSize,
                    _imageOffset.X,
                    _imageOffset.Y,
                    intensity,
                    distance,
                    zoom,
                    checkExposive.Checked,
                    xAngle,
                    yAngle,
                    0,
                    (int)numericUpDownKelvin.Value,
                    _iesFile);

                if (pictureBox1.Image != null
                    && _lastRenderParameters == parameters
                    && pictureBox1.Image.Height == _lastRenderParameters.ImageSize)
                {
                    // No changes
                    _changing = false;
                    return;
                }
                else
                {
                    // The snapshot is stored before GetIesImage runs.
                    _lastRenderParameters = parameters;
                }

                bitmap = IesRender.GetIesImage(
                    _iesFile,
                    imageSize,
                    _imageOffset.X,
                    _imageOffset.Y,
                    intensity,
                    distance,
                    zoom,
                    checkExposive.Checked,
                    xAngle,
                    yAngle,
                    0,
                    (int)numericUpDownKelvin.Value);

                // Render output uses the FitMaximum fill mode on a black background.
                pictureBox1.FillMode = IesVewPictureBox.Fill.FitMaximum;
                pictureBox1.BackColor = Color.Black;
            }
            else
            {
                // Diagram mode: the brightness, distance, zoom, angle and Kelvin fields are
                // zeroed, so moving those sliders leaves this snapshot unchanged.
                var parameters = new IesRenderParameters(
                    rbtnRender.Checked,
                    ImageSize,
                    _imageOffset.X,
                    _imageOffset.Y,
                    0,
                    0,
                    0,
                    checkExposive.Checked,
                    0,
                    0,
                    0,
                    0,
                    _iesFile);

                if (pictureBox1.Image != null
                    && _lastRenderParameters == parameters
                    && pictureBox1.Image.Height == _lastRenderParameters.ImageSize)
                {
                    // No changes
                    _changing = false;
                    return;
                }

                // The diagram is drawn at the current height, cropped by 4 px at the edges, and
                // the uncropped source is disposed once the crop exists.
                var image = IesRender.GetIesDiagramm(_iesFile, ImageSize, false);
                if (image != null)
                {
                    bitmap = ImageUtils.CropEdges(image, 4);
                    image.Dispose();
                    pictureBox1.BackColor = Color.FromArgb(192, 192, 192);
                    pictureBox1.FillMode = IesVewPictureBox.Fill.FitAll;
                }
            }

            // The new bitmap is assigned before the old one is disposed, so the picture box never
            // holds a disposed image. When no bitmap was produced, the old image stays and only
            // the background is reset.
            if (bitmap != null)
            {
                var previousImage = pictureBox1.Image;
                pictureBox1.Image = bitmap;
                previousImage?.Dispose();
            }
            else
            {
                pictureBox1.BackColor = _defaultColor;
            }

            _changing = false;
        }

        private void trackBar_ValueChanged(object sender, EventArgs e)
        {
            UpdatePreviewIes();
        }

        /// <summary>
        /// Only user edits, focused and outside a batch, are handled. Values up to 15000 move the
        /// slider, whose own handler renders, and the render call here then usually hits the
        /// unchanged-input check. Higher values leave the slider alone and render with the typed
        /// value.
        /// </summary>
        private void numericUpDownKelvin_ValueChanged(object sender, EventArgs e)
        {
            if (!_changing && numericUpDownKelvin.Focused)
            {
                if (numericUpDownKelvin.Value <= trackBarColor.Maximum)
                {
                    trackBarColor.Value = (int)numericUpDownKelvin.Value;
                }
                UpdatePreviewIes();
            }
        }

        private void trackBarZoom_ValueChanged(object sender, EventArgs e)
        {
            // The picture box zoom is updated before rendering, as zoom / 100.
            pictureBox1.UpdateZoom(trackBarZoom.Value / DEFAULT_MULTIPLY);

            UpdatePreviewIes();
        }

        private void checkExposive_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePreviewIes();
        }

        /// <summary>
        /// Both radio buttons share this handler, so one switch raises it twice. The settings group
        /// is enabled only in render mode. Pan, zoom and the render react only to rbtnRender's
        /// event, so each switch renders once.
        /// </summary>
        private void rbtnRender_CheckedChanged(object sender, EventArgs e)
        {
            groupBoxRenderSettings.Enabled = rbtnRender.Checked;
            if (sender.Equals(rbtnRender))
            {
                pictureBox1.EnablePan = rbtnRender.Checked;
                pictureBox1.EnableZoom = rbtnRender.Checked;
            }

            if (sender.Equals(rbtnRender))
            {
                UpdatePreviewIes();
            }
        }
    }
}
