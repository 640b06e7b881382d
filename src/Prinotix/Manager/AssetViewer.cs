using Ab3d;
using Ab3d.Animation;
using Ab3d.Assimp;
using Ab3d.Cameras;
using Ab3d.Common.Cameras;
using Ab3d.Controls;
using Ab3d.Visuals;
using Assimp;
using Assimp.Unmanaged;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Prinotix.Drawing;
using Prinotix.Forms.Extensions;
using Prinotix.Manager.AssetForms;
using Prinotix.Manager.Assets;
using Prinotix.Resources;
using Button = Prinotix.Forms.Button;
using Image = System.Drawing.Image;
using MediaPlayer = Prinotix.Drawing.MediaPlayer;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;

namespace Prinotix.Manager
{
    public class AssetViewer : UserControl
    {
        private System.Windows.Forms.Integration.ElementHost elementViewport;
        private System.Windows.Controls.Viewport3D _viewport3D;
        private ModelVisual3D BoneMarkersVisual3D;
        private TargetPositionCamera _targetCamera;
        private Prinotix.Drawing.SimpleGridVisual3D wireGrid;
        private MouseCameraController _mouseCameraController;

        private System.Windows.Controls.Grid _rootGrid;

        private System.Windows.Controls.Image controlSaveScreen;
        private ModelVisual3D visual;
        private const double SAVE_SCREEN_OPACITY = 0.9;

        private readonly SolidColorBrush backgroundBrush = new(System.Windows.Media.Color.FromRgb(80, 80, 80));
        private const int COLOR = 80;
        private TableLayoutPanel panelAnimation;
        private ProgressBar progressBar1;
        private TableLayoutPanel panelAnimationTop;
        public string FileName { get; private set; }
        private float _rowStyleHeight;
        private MediaType CurrentMedia;
        private MediaType _defaultMediaType = MediaType.Static;
        private bool _hideControls;

        private Prinotix.Forms.PanZoomPictureBox panZoomPictureBox;
        private Prinotix.Forms.TrackBar trackBarVolume;
        private Prinotix.Forms.Label labelSound;
        private Panel panelSound;
        private Panel panelAnimationPlay;
        private Prinotix.Forms.TrackBar AnimationSlider;
        private Button buttonStart;
        internal Prinotix.Forms.Label labelFrames;
        private Prinotix.Forms.CheckBox checkBoxSnapCamera;
        private Prinotix.Forms.ComboBoxEx comboBoxAnimations;
        private Prinotix.Forms.Label labelAnimations;
        private Panel panelBvhAnimation;
        private Prinotix.Forms.GroupBox groupBoxShowBonesOrMesh;
        private Prinotix.Forms.RadioButton radioButtonShowMesh;
        private Prinotix.Forms.RadioButton radioButtonShowSkeleton;

        private AssimpAnimationController _assimpAnimationController;
        private volatile Prinotix.Forms.ImageAnimator animator;
        private bool _isAnimationStarted;
        private MediaPlayer _mediaPlayer;
        private readonly EventWaitHandle _waitHandleImage = new ManualResetEvent(true);
        /// <summary>Lock object which prevents starting the image render thread more than once.</summary>
        private readonly object _lockObject = new();
        private Thread _threadAnimateImagesRender;
        private IesRenderForm IesRenderViewport;
        private double _lastUIFrameNumber;
        private bool _sliderChanged;
        public bool AutoPlay { get; set; } = true;

        public bool ShowOpenViewerIcon
        {
            get=>panZoomPictureBox.ShowOpenViewerIcon;
            set => panZoomPictureBox.ShowOpenViewerIcon = value;
        } 

        public event Action<object> OnViewportChanged;
        public event Action<string, string> OnScreenshotSave;
        public event EventHandler OnOpenViewerWindow;

        public AssetViewer()
        {
            InitializeComponent();
            ApplyLocalization();
            
            FileName = string.Empty;
           
            buttonStart.FlatStyle = FlatStyle.Standard;
            buttonStart.FlatAppearance.MouseOverBackColor = buttonStart.FlatAppearance.BorderColor =
                buttonStart.FlatAppearance.MouseDownBackColor = buttonStart.FlatAppearance.CheckedBackColor =
                    buttonStart.BackColor;
            buttonStart.FlatAppearance.BorderSize = 0;
            buttonStart.BackgroundImageLayout = ImageLayout.Zoom;
            buttonStart.BackgroundImage = ImageResources.start_play;

            labelSound.BackgroundImageLayout = ImageLayout.Zoom;
            labelSound.BackgroundImage = ImageResources.volume;
            labelSound.Enabled = true;
            panelSound.Enabled = false;
            trackBarVolume.Scroll += TrackBarVolume_Scroll;
            AnimationSlider.Scroll += AnimationSlider_Scroll;
            AnimationSlider.MouseDown += AnimationSlider_MouseDown;

            elementViewport.Child = SetUpWpf3D();
            elementViewport.Child.AllowDrop = true;
            elementViewport.Child.Drop += ViewPortForm_DragDrop;
            panZoomPictureBox.AllowDrop = true;
            panZoomPictureBox.OpenViewerClick += (s, e) => {  OnOpenViewerWindow?.Invoke(this, EventArgs.Empty); };

            panZoomPictureBox.DragEnter += Control_DragEnter;
            panZoomPictureBox.DragOver += Control_DragEnter;
            panZoomPictureBox.DragDrop += Control_DragDrop;

            IesRenderViewport.PictureBoxArea.DragEnter += Control_DragEnter;
            IesRenderViewport.PictureBoxArea.DragOver += Control_DragEnter;
            IesRenderViewport.PictureBoxArea.DragDrop += Control_DragDrop;

            comboBoxAnimations.SelectedIndexChanged += ComboBoxAnimations_SelectedIndexChanged;
            radioButtonShowMesh.CheckedChanged += RadioButtonShowMesh_CheckedChanged;
            
            ShowViewport(_defaultMediaType);
            Prinotix.Manager.Localization.Properties.Resources.LocaleChanged += (s, e) => { ApplyLocalization(); };
        }

        private void ApplyLocalization()
        {
            checkBoxSnapCamera.Text = Prinotix.Manager.Localization.Properties.Resources.AssetViewer_SnapCamera;
            groupBoxShowBonesOrMesh.Text = Prinotix.Manager.Localization.Properties.Resources.AssetViewer_Show;
            radioButtonShowMesh.Text = Prinotix.Manager.Localization.Properties.Resources.AssetViewer_Mesh;
            radioButtonShowSkeleton.Text = Prinotix.Manager.Localization.Properties.Resources.AssetViewer_SkeletonBones;
        }

        public void MediaPlay()
        {
            buttonStart.PerformClick();
        }

        public void ResizeViewPort()
        {
            if (elementViewport.Visible == false)
                return;
            _rootGrid.RenderSize = _viewport3D.RenderSize= _mouseCameraController.RenderSize = _targetCamera.RenderSize = new System.Windows.Size(ClientSize.Width, ClientSize.Height);
        }

        /// <summary>
        /// Accepts only a WPF DataObject carrying a file drop whose first entry is a non-blank path
        /// of an existing file. Any further dropped files are ignored.
        /// </summary>
        public static bool IsValidData(System.Windows.IDataObject dataObject, out string file)
        {
            file = null;
            if (!dataObject.GetDataPresent(System.Windows.DataFormats.FileDrop))
                return false;

            if (dataObject is not System.Windows.DataObject data)
                return false;

            var values = data.GetFileDropList();
            if (values.Count <= 0)
                return false;
            file= values[0];
            if (string.IsNullOrWhiteSpace(file))
                return false;
            return Prinotix.IO.AssetFile.Exists(file);
        }

        public bool HasImage()
        {
            switch (CurrentMedia)
            {
                case MediaType.Unknown: return false;
                case MediaType.Static:
                case MediaType.AnimatedPicture:
                    return (panZoomPictureBox.Image != null) && !IesRenderViewport.HasImage();
                case MediaType.Media: return _mediaPlayer is { IsOpened: true };
                case MediaType.IES: return IesRenderViewport.HasImage();
                case MediaType.Model: return visual is not null;
            }

            return false;
        }

        public void SetDefaultMedia(MediaType type)
        {
            _defaultMediaType = type;
            ShowViewport(type);
        }

        public void ShowControls()
        {
            _hideControls = false;
            IesRenderViewport.ShowControls();
            panelAnimationTop.Show();
            UpdateInteractiveControls();
            if (controlSaveScreen != null)
                controlSaveScreen.Visibility = System.Windows.Visibility.Visible;
        }

        public void HideControls()
        {
            _hideControls = true;
            IesRenderViewport.HideControls();
            panelAnimationTop.Hide();
        }

        public void ShowIESDiagram()
        {
            IesRenderViewport.ShowDiagram();
        }

        public void ShowIESRender()
        {
            IesRenderViewport.ShowRender();
        }

        /// <summary>
        /// Model shows the viewport and loads FileName into it. IES, Media and other types select
        /// the matching view and hide the rest.
        /// </summary>
        private void ShowViewport(MediaType type)
        {
            switch (type)
            {
                case MediaType.IES:
                    HideElements(IesRenderViewport);
                    break;
                case MediaType.Media:
                    HideElements(panZoomPictureBox);
                    panZoomPictureBox.EnableZoom = false;
                    panZoomPictureBox.Visible = true;
                    break;
                case MediaType.Model:
                    ClearViewport();
                    elementViewport.Visible = true;
                    ResizeViewPort();
                    Setup3DObjects();
                    elementViewport.Visible = true;
                    // clearViewport is false here because the model was just loaded. Clearing it
                    // again would remove it.
                    HideElements(elementViewport, clearViewport: false);
                    AddPanellBottom();
                    if (AutoPlay)
                        buttonStart.PerformClick();
                    break;
                default:
                    HideElements(panZoomPictureBox);
                    panZoomPictureBox.EnableZoom = true;
                    panZoomPictureBox.Visible = true;
                    break;
            }
        }

        /// <summary>
        /// Picks the media kind from the file and routes it to the matching view. The incoming
        /// image can be taken over by the view or disposed here. In the AnimatedPicture and Media
        /// cases it is kept and shown, so callers must not dispose it after the call.
        /// </summary>
        public void Update(string file, Image image = null)
        {
            var previousMedia = CurrentMedia;

            // Rooted paths are normalised so later comparisons against FileName, as in the
            // drag-drop checks, use one form of the path.
            if (!string.IsNullOrWhiteSpace(file) && Prinotix.IO.AssetPath.IsPathRooted(file))
                file = Prinotix.IO.AssetPath.GetFullPath(file);

            // A rooted path that no longer exists resets the viewer to the default view. Relative
            // names are passed on unchecked.
            if (Prinotix.IO.AssetPath.IsPathRooted(file))
            {
                if (!Prinotix.IO.AssetFile.Exists(file))
                {
                    SetDefaultMedia(_defaultMediaType);
                    return;
                }
            }

            var ext = Prinotix.IO.AssetPath.GetExtension(file);
            var media = MediaType.Unknown;
            Image media_image = null;
            bool isAnimated = false;
            bool isOK = false;

            // The file is opened once only to decide whether a GIF has more than one frame. Read
            // errors leave isAnimated false, and the GIF is then handled as a still image.
            if (".gif".Equals(ext, StringComparison.OrdinalIgnoreCase) && File.Exists(file))
            {
                try
                {
                    using Image img = Image.FromFile(file);
                    isAnimated = System.Drawing.ImageAnimator.CanAnimate(img);
                }
                catch
                {
                }
            }

            // Model formats are checked first, so an extension Assimp accepts is always shown as a
            // model, even if other branches would also match it.
            if (AssimpLibrary.Instance.IsExtensionSupported(ext))
            {
                media = MediaType.Model;
                isOK = true;
            }
            else
            {
                try
                {
                    if (Prinotix.Drawing.Thumbnail.Formats.IsMediaFormat(ext))
                    {
                        media = MediaType.Media;
                        isOK = true;
                    }
                    else if (Extensions.IsPhotometric(file))
                    {
                        media = MediaType.IES;
                        isOK = true;
                    }
                    else if (File.Exists(file) &&
                             (isAnimated ||
                              ".ifl".Equals(ext, StringComparison.OrdinalIgnoreCase) ||
                              ".rpc".Equals(ext, StringComparison.OrdinalIgnoreCase) ||
                              ".bip".Equals(ext, StringComparison.OrdinalIgnoreCase)))
                    {
                        media = MediaType.AnimatedPicture;
                        isOK = true;
                    }
                    else
                    {
                        // Use simple thumbnail only.
                        if ((image == null) && File.Exists(file) && Prinotix.MaxOps.MaxScript.OnCanImportBitmap(file, true))
                        {
                            var desiredSize = new Size(3000, 3000);
                            media_image = Prinotix.Drawing.Thumbnail.ThumbnailFromFile(file, null, null, desiredSize.Width);
                        }
                        else
                        {
                            media_image = image;
                        }

                        // The Windows shell thumbnail is the last fallback. Failures there are
                        // ignored, and the file then counts as unsupported.
                        if ((media_image == null) && File.Exists(file))
                        {
                            try
                            {
                                media_image = Microsoft.WindowsAPICodePack.Shell.ShellObject.FromParsingName(file)
                                    .Thumbnail.ExtraLargeBitmap;
                            }
                            catch { }
                        }

                        if (media_image != null)
                        {
                            media = MediaType.Static;
                            isOK = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Proxy.Logging.Instance.Error(ex, Proxy.Logging.GetCurrentMethod());
                }
            }

            // On failure any image created here is disposed. The caller's image is disposed too,
            // unless it is the same object.
            if (!isOK)
            {
                media_image?.Dispose();
                if (!ReferenceEquals(image, media_image))
                    image?.Dispose();
                HideElements();
                FileName = string.Empty;
                SetDefaultMedia(_defaultMediaType);
                return;
            }

            var bottomPanelsBoundsBeforeUpdate = GetBottomPanelsBounds();
            this.SuspendDrawing();
            try
            {
                // The frame callback is detached before the old model's animation is stopped, so
                // it cannot update the UI with stale frames during the switch.
                if (_assimpAnimationController != null)
                    _assimpAnimationController.AfterFrameUpdated -= AssimpAnimationController_AfterFrameUpdated;
                StopAnimation();

                _mediaPlayer?.CloseMedia();

                // CurrentMedia stays Unknown until a case below confirms the new media. A media
                // file that fails to open therefore leaves the viewer reporting Unknown.
                CurrentMedia = MediaType.Unknown;
                ResetAnimationLabels();

                // The caller's image is disposed unless it will be displayed. AnimatedPicture and
                // Media show it as the first frame or poster.
                if ((image != null) && !ReferenceEquals(image, media_image))
                {
                    if (media != MediaType.AnimatedPicture && media != MediaType.Media)
                        image.Dispose();
                }

                switch (media)
                {
                    case MediaType.Media:
                        {
                            FileName = file;
                            HideElements(panZoomPictureBox, true, refresh: false);
                            panelSound.Enabled = true;
                            animator?.Clear();
                            _isAnimationStarted = false;
                            panZoomPictureBox.Visible = true;
                            panelAnimation.Enabled = true;
                            AnimationSlider.Minimum = 0;
                            AnimationSlider.Value = 0;

                            if (_mediaPlayer == null)
                            {
                                _mediaPlayer = new MediaPlayer();
                                _mediaPlayer.FrameUpdated += Player_FrameUpdated;
                                _mediaPlayer.MediaEnd += Player_MediaEnd;
                            }

                            panZoomPictureBox.EnableZoom = false;
                            OnViewportChanged?.Invoke(this);
                            // Volume is applied after OpenMedia.
                            _mediaPlayer.OpenMedia(FileName);
                            _mediaPlayer.Volume = trackBarVolume.Value;
                            if (image != null)
                                panZoomPictureBox.Image = image;

                            // AutoPlay is rewritten by the play button, so the last play or pause
                            // the user chose carries over to the next file.
                            if (AutoPlay)
                                buttonStart.PerformClick();
                            if (_mediaPlayer is { IsOpened: true })
                                CurrentMedia = MediaType.Media;
                            break;
                        }

                    case MediaType.IES:
                    {
                        IesRenderViewport.Update(file);
                        HideElements(IesRenderViewport, refresh: false);
                        CurrentMedia = MediaType.IES;
                        break;
                    }

                    case MediaType.AnimatedPicture:
                        {
                            panZoomPictureBox.EnableZoom = false;
                            FileName = file;
                            HideElements(panZoomPictureBox, true, refresh: false);
                            animator?.Clear();
                            _isAnimationStarted = false;
                            panelAnimation.Enabled = true;
                            panZoomPictureBox.Image = image;
                            panZoomPictureBox.Visible = true;
                            AnimationSlider.Minimum = 1;
                            AnimationSlider.Value = 1;
                            CurrentMedia = MediaType.AnimatedPicture;
                            if (AutoPlay)
                                StartAnimation();
                            break;
                        }

                    case MediaType.Static:
                        {
                            HideElements(panZoomPictureBox, refresh: false);
                            panZoomPictureBox.EnableZoom = true;
                            panZoomPictureBox.Image = media_image;
                            panZoomPictureBox.Visible = true;
                            CurrentMedia = MediaType.Static;
                            break;
                        }

                    // The model itself is loaded later by ShowViewport. That call runs after
                    // FileName is set, because Setup3DObjects reads FileName.
                    case MediaType.Model:
                        {
                            CurrentMedia = MediaType.Model;
                            break;
                        }
                }

                // Free any other resources.
                GC.Collect();
                if (previousMedia == MediaType.Model)
                {
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }

                FileName = file;
                string description;
                if (CurrentMedia == MediaType.Model)
                    description = GetDescription(file);
                else if (Prinotix.IO.AssetPath.IsPathRooted(file))
                    description = Prinotix.IO.AssetPath.GetFileName(file); 
                else
                    description = file;
                
                if (string.IsNullOrWhiteSpace(description))
                    description = "View Asset";
                
                Text = description;

                if (CurrentMedia == MediaType.Model)
                    ShowViewport(CurrentMedia);
            }
            finally
            {
                if (_hideControls)
                    HideControls();
                else
                    ShowControls();
                UpdateInteractiveControls();
                // A change of media kind repaints the whole control. When the kind stays the same,
                // only the bottom panels' old and new areas are redrawn, which avoids flicker.
                var clearFlag = !(previousMedia == CurrentMedia);
                this.ResumeDrawing(clearFlag);
                // Skips the redraw if called during disposal or before the window handle exists,
                // since there is nothing to paint.
                if (!clearFlag)
                    InvalidateBottomPanels(bottomPanelsBoundsBeforeUpdate);
            }
        }

        private Rectangle GetBottomPanelsBounds()
        {
            Rectangle bounds = Rectangle.Empty;
            var panels = new Control[] {
                panelAnimation, panelAnimationTop };

            foreach (Control panel in panels)
            {
                if (panel.Visible)
                    bounds = bounds.IsEmpty ? panel.Bounds : Rectangle.Union(bounds, panel.Bounds);
            }

            return bounds;
        }

        private void InvalidateBottomPanels(Rectangle boundsBefore)
        {
            if (IsDisposed || !IsHandleCreated)
                return;

            Rectangle boundsAfter = GetBottomPanelsBounds();
            Rectangle invalidateBounds = boundsBefore.IsEmpty 
                ? boundsAfter 
                : boundsAfter.IsEmpty ? boundsBefore : Rectangle.Union(boundsBefore, boundsAfter);
            if (invalidateBounds.IsEmpty)
                return;

            Invalidate(invalidateBounds, true);
            Update();
        }

        public static MediaType GetMediaType(string file)
        {
            if (string.IsNullOrWhiteSpace(file))
                return MediaType.Unknown;

            var ext = Prinotix.IO.AssetPath.GetExtension(file);
            if (AssimpLibrary.Instance.IsExtensionSupported(ext))
                return MediaType.Model;
            if (Extensions.IsPhotometric(ext))
                return MediaType.IES;
            if (Prinotix.Drawing.Thumbnail.Formats.IsMediaFormat(ext))
                return MediaType.Media;
            if (".gif".Equals(ext, StringComparison.OrdinalIgnoreCase) ||
                             ".ifl".Equals(ext, StringComparison.OrdinalIgnoreCase) ||
                             ".rpc".Equals(ext, StringComparison.OrdinalIgnoreCase) ||
                             ".bip".Equals(ext, StringComparison.OrdinalIgnoreCase))
                return MediaType.AnimatedPicture;

            return MediaType.Static;
        }

        public MediaType CurrentMediaType
        {
            get
            {
                if (HasImage())
                    return CurrentMedia;
                return MediaType.Unknown;
            }
        }

        public bool EnableZoom
        {
            get => panZoomPictureBox.EnableZoom;
            set => panZoomPictureBox.EnableZoom = value;
        }

        private void UpdateInteractiveControls()
        {
            var isModel = CurrentMedia == MediaType.Model && elementViewport.Visible;
            var showControlAnimation = isModel ||
                                       CurrentMedia == MediaType.Media ||
                                       CurrentMedia == MediaType.AnimatedPicture;

            panelBvhAnimation.Visible = isModel;
            groupBoxShowBonesOrMesh.Visible = isModel;
            checkBoxSnapCamera.Visible = isModel;

            panelAnimationPlay.Visible = showControlAnimation;
            labelFrames.Visible = showControlAnimation;

            panelSound.Visible = CurrentMedia == MediaType.Media;
        }

        /// <summary>
        /// Shows only keepControl and hides the other views. A null keepControl shows the 3D
        /// viewport and its panel. The current picture is disposed each time, so the picture box
        /// never keeps an image across calls.
        /// </summary>
        public void HideElements(Control keepControl = null, bool baseAnimations = false, bool closeMedia = false, bool clearViewport = true,
            bool refresh = true)
        {
            this.SuspendDrawing();
            Text = Prinotix.Manager.Localization.Properties.Resources.AssetViewer_Title;
            progressBar1.Visible = false;
            panelSound.Enabled = false;
            StopAnimation();

            if (closeMedia)
            {
                _mediaPlayer?.CloseMedia();
            }

            if (clearViewport)
            {
                ClearViewport();
            }

            AnimationSlider.Value = AnimationSlider.Minimum;
            // The animation panel is visible only together with the 3D viewport, or when no
            // control is kept.
            elementViewport.Visible = panelAnimation.Visible = keepControl == null || ReferenceEquals(keepControl, elementViewport);
            IesRenderViewport.Visible = ReferenceEquals(keepControl, IesRenderViewport);

            //remove old image
            panZoomPictureBox.Image?.Dispose();
            panZoomPictureBox.Image = null;
            panZoomPictureBox.ImageLocation = string.Empty;
            panZoomPictureBox.Visible = ReferenceEquals(keepControl, panZoomPictureBox);
            if (panZoomPictureBox.Visible)
            {
                OnViewportChanged?.Invoke(panZoomPictureBox);
            }
            else if (IesRenderViewport.Visible)
            {
                OnViewportChanged?.Invoke(IesRenderViewport);
            }

            // baseAnimations collapses the frame-label row to 0 and remembers its height, so a
            // later call without the flag can restore it. The height is stored only while it is
            // above 0, so a second collapse cannot overwrite it with 0.
            if (baseAnimations)
            {
                if (panelAnimation.RowStyles[0].Height > 0)
                {
                    _rowStyleHeight = panelAnimation.RowStyles[0].Height;
                }

                panelAnimation.BackColor = panZoomPictureBox.BackColor;
                UpdateBackColors(panelAnimation);
                panelAnimation.Visible = true;
                panelAnimation.RowStyles[0].Height = 0;
            }
            else if (_rowStyleHeight > 0)
            {
                panelAnimation.RowStyles[0].Height = _rowStyleHeight;
            }

            UpdateInteractiveControls();
            this.ResumeDrawing(refresh);
        }

        public void Clear()
        {
            _mediaPlayer?.CloseMedia();
            panZoomPictureBox.Image?.Dispose();
            panZoomPictureBox.Image = null;
            panelAnimation.Hide();
            IesRenderViewport.Clear();
            ClearViewport();
            FileName = string.Empty;
            IesRenderViewport.Clear();
        }


        #region Viewport events

        private void ViewPortForm_DragDrop(object sender, System.Windows.DragEventArgs e)
        {
            if (!AllowDrop)
                return;

            // Dropping the file that is already shown is rejected, so it does not reload.
            if (!IsValidData(e.Data, out var file) || FileName.Equals(file, StringComparison.OrdinalIgnoreCase))
            {
                e.Effects = System.Windows.DragDropEffects.None;
                return;
            }

            Update(file, null);
        }

        private void Control_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (!AllowDrop)
                return;

            if (e.Data == null || !e.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop))
                return;

            // The WinForms drop data is rewrapped as a WPF DataObject so both drop paths share
            // IsValidData.
            if (!IsValidData(new System.Windows.DataObject(System.Windows.DataFormats.FileDrop,
                    e.Data.GetData(System.Windows.DataFormats.FileDrop)), out var file) ||
                FileName.Equals(file, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            Update(file, null);
        }

        private void Control_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (!AllowDrop)
                return;

            if (e.Data == null || !e.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop))
            {
                e.Effect = System.Windows.Forms.DragDropEffects.None;
                return;
            }

            e.Effect = System.Windows.Forms.DragDropEffects.Move;
        }

        #endregion

        /// <summary>
        /// Runs once: it stops playback and frees the media, animator and host, then drops the 3D
        /// references. Later calls only reach the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                HideElements();
                AnimationSlider.MouseDown -= AnimationSlider_MouseDown;
                _mediaPlayer?.Dispose();
                animator?.Dispose();
                elementViewport.Dispose();
                _viewport3D = null;
                BoneMarkersVisual3D = null;
                _targetCamera = null;
                wireGrid = null;
                _mouseCameraController = null;
                visual = null;
                _rootGrid = null;
                GC.Collect();
            }
            base.Dispose(disposing);
        }

        private void SaveScreen_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((System.Windows.Controls.Image)sender).Opacity = 1;
        }

        private void SaveScreen_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((System.Windows.Controls.Image)sender).Opacity = SAVE_SCREEN_OPACITY;
        }

        private void SaveScreen_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (FileName == null)
            {
                return;
            }

            var outFile = FileName + ".jpeg";
            var index = 0;
            while (File.Exists((outFile)))
            {
                index++;
                outFile = string.Format("{0}-{1:00}.jpeg", FileName, index);
            }

            // The render size is the grid's current on-screen size in device-independent units,
            // truncated to whole pixels.
            var size = new System.Drawing.Size((int)_rootGrid.ActualWidth, (int)_rootGrid.ActualHeight);
            using var img = RenderToBitmap(_targetCamera, size);
            if (img == null)
            {
                return;
            }

            try
            {
                Prinotix.Drawing.Thumbnail.SaveThumbnail(img, outFile);
                // If the direct save did not produce the file, it is written to the temp folder
                // and moved into place.
                if (!File.Exists(outFile))
                {
                    var temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".jpeg");
                    Prinotix.Drawing.Thumbnail.SaveThumbnail(img, temp);
                    Prinotix.IO.AssetFile.Move(temp, outFile);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return;
            }

            if (!File.Exists(outFile))
            {
                return;
            }

            OnScreenshotSave?.Invoke(FileName, outFile);
            Console.WriteLine(FileName + ":::" + outFile);
        }

        /// <summary>
        /// The PNG is decoded with OnLoad caching, so the bitmap is fully read before the stream is
        /// disposed.
        /// </summary>
        private static System.Windows.Media.ImageSource ConvertToImageSource(Image image)
        {
            using MemoryStream ms = new MemoryStream();
            image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            ms.Seek(0, SeekOrigin.Begin);

            BitmapImage bmpImg = new BitmapImage();
            bmpImg.BeginInit();
            bmpImg.CacheOption = BitmapCacheOption.OnLoad;
            bmpImg.StreamSource = ms;
            bmpImg.EndInit();
            return bmpImg;
        }

        private void AddPanellBottom()
        {
            OnViewportChanged?.Invoke(_rootGrid);
        }

        private void ResetAnimationLabels()
        {
            AnimationSlider.Value = AnimationSlider.Minimum;
            labelFrames.Text = string.Format(Prinotix.Manager.Localization.Properties.Resources.AssetViewer_Frame, 0, 0);
            labelAnimations.Text = string.Format(Prinotix.Manager.Localization.Properties.Resources.AssetViewer_Animations, 0);
            comboBoxAnimations.Items.Clear();
        }

        private static void UpdateBackColors(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                child.BackColor = parent.BackColor;
                UpdateBackColors(child);
            }
        }

        public void SetBackColor(System.Drawing.Color backColor)
        {
            BackColor = backColor;
            backgroundBrush.Color = System.Windows.Media.Color.FromRgb(backColor.R, backColor.G, backColor.B);
            if (IesRenderViewport != null)
                BackColor = backColor;
            if (panZoomPictureBox != null)
                panZoomPictureBox.BackColor = backColor;
        }

        #region Designer

        private void InitializeComponent()
        {
            this.elementViewport = new System.Windows.Forms.Integration.ElementHost();
            this.panelAnimation = new System.Windows.Forms.TableLayoutPanel();
            this.panelSound = new System.Windows.Forms.Panel();
            this.trackBarVolume = new Prinotix.Forms.TrackBar();
            this.labelSound = new Prinotix.Forms.Label();
            this.panelAnimationPlay = new System.Windows.Forms.Panel();
            this.AnimationSlider = new Prinotix.Forms.TrackBar();
            this.buttonStart = new Prinotix.Forms.Button();
            this.checkBoxSnapCamera = new Prinotix.Forms.CheckBox();
            this.labelFrames = new Prinotix.Forms.Label();
            this.panelAnimationTop = new System.Windows.Forms.TableLayoutPanel();
            this.groupBoxShowBonesOrMesh = new Prinotix.Forms.GroupBox();
            this.radioButtonShowMesh = new Prinotix.Forms.RadioButton();
            this.radioButtonShowSkeleton = new Prinotix.Forms.RadioButton();
            this.panelBvhAnimation = new System.Windows.Forms.Panel();
            this.labelAnimations = new Prinotix.Forms.Label();
            this.comboBoxAnimations = new Prinotix.Forms.ComboBoxEx();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.panZoomPictureBox = new Prinotix.Forms.PanZoomPictureBox();
            this.IesRenderViewport = new Prinotix.Manager.AssetForms.IesRenderForm();
            this.panelAnimation.SuspendLayout();
            this.panelSound.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarVolume)).BeginInit();
            this.panelAnimationPlay.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.AnimationSlider)).BeginInit();
            this.panelAnimationTop.SuspendLayout();
            this.groupBoxShowBonesOrMesh.SuspendLayout();
            this.panelBvhAnimation.SuspendLayout();
            this.SuspendLayout();
            // 
            // elementViewport
            // 
            this.elementViewport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementViewport.Location = new System.Drawing.Point(0, 0);
            this.elementViewport.Name = "elementViewport";
            this.elementViewport.Size = new System.Drawing.Size(560, 478);
            this.elementViewport.TabIndex = 1;
            this.elementViewport.Text = "elementHost1";
            this.elementViewport.Child = null;
            // 
            // panelAnimation
            // 
            this.panelAnimation.AutoSize = true;
            this.panelAnimation.ColumnCount = 2;
            this.panelAnimation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.panelAnimation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 116F));
            this.panelAnimation.Controls.Add(this.panelSound, 1, 1);
            this.panelAnimation.Controls.Add(this.panelAnimationPlay, 0, 1);
            this.panelAnimation.Controls.Add(this.checkBoxSnapCamera, 1, 0);
            this.panelAnimation.Controls.Add(this.labelFrames, 0, 0);
            this.panelAnimation.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelAnimation.Location = new System.Drawing.Point(0, 554);
            this.panelAnimation.Name = "panelAnimation";
            this.panelAnimation.RowCount = 2;
            this.panelAnimation.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.panelAnimation.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
            this.panelAnimation.Size = new System.Drawing.Size(560, 46);
            this.panelAnimation.TabIndex = 3;
            // 
            // panelSound
            // 
            this.panelSound.Controls.Add(this.trackBarVolume);
            this.panelSound.Controls.Add(this.labelSound);
            this.panelSound.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelSound.Location = new System.Drawing.Point(447, 23);
            this.panelSound.Name = "panelSound";
            this.panelSound.Size = new System.Drawing.Size(110, 20);
            this.panelSound.TabIndex = 10;
            // 
            // trackBarVolume
            // 
            this.trackBarVolume.AutoSize = false;
            this.trackBarVolume.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trackBarVolume.Location = new System.Drawing.Point(20, 0);
            this.trackBarVolume.Margin = new System.Windows.Forms.Padding(0, 2, 3, 2);
            this.trackBarVolume.Maximum = 100;
            this.trackBarVolume.Name = "trackBarVolume";
            this.trackBarVolume.Size = new System.Drawing.Size(90, 20);
            this.trackBarVolume.TabIndex = 3;
            this.trackBarVolume.TickFrequency = 50;
            this.trackBarVolume.Value = 50;
            // 
            // labelSound
            // 
            this.labelSound.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelSound.Location = new System.Drawing.Point(0, 0);
            this.labelSound.MaximumSize = new System.Drawing.Size(20, 20);
            this.labelSound.Name = "labelSound";
            this.labelSound.Size = new System.Drawing.Size(20, 20);
            this.labelSound.TabIndex = 2;
            // 
            // panelAnimationPlay
            // 
            this.panelAnimationPlay.Controls.Add(this.AnimationSlider);
            this.panelAnimationPlay.Controls.Add(this.buttonStart);
            this.panelAnimationPlay.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelAnimationPlay.Location = new System.Drawing.Point(3, 23);
            this.panelAnimationPlay.Name = "panelAnimationPlay";
            this.panelAnimationPlay.Size = new System.Drawing.Size(438, 20);
            this.panelAnimationPlay.TabIndex = 5;
            // 
            // AnimationSlider
            // 
            this.AnimationSlider.AutoSize = false;
            this.AnimationSlider.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AnimationSlider.Location = new System.Drawing.Point(20, 0);
            this.AnimationSlider.Margin = new System.Windows.Forms.Padding(0, 2, 3, 2);
            this.AnimationSlider.Name = "AnimationSlider";
            this.AnimationSlider.Size = new System.Drawing.Size(418, 20);
            this.AnimationSlider.TabIndex = 3;
            this.AnimationSlider.TickFrequency = 50;
            // 
            // buttonStart
            // 
            this.buttonStart.Dock = System.Windows.Forms.DockStyle.Left;
            this.buttonStart.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonStart.Location = new System.Drawing.Point(0, 0);
            this.buttonStart.MaximumSize = new System.Drawing.Size(20, 20);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new System.Drawing.Size(20, 20);
            this.buttonStart.TabIndex = 2;
            this.buttonStart.UseVisualStyleBackColor = true;
            this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
            // 
            // checkBoxSnapCamera
            // 
            this.checkBoxSnapCamera.AutoSize = true;
            this.checkBoxSnapCamera.Checked = true;
            this.checkBoxSnapCamera.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSnapCamera.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkBoxSnapCamera.Location = new System.Drawing.Point(447, 3);
            this.checkBoxSnapCamera.Name = "checkBoxSnapCamera";
            this.checkBoxSnapCamera.Size = new System.Drawing.Size(110, 14);
            this.checkBoxSnapCamera.TabIndex = 5;
            this.checkBoxSnapCamera.Text = "Snap Camera";
            this.checkBoxSnapCamera.UseVisualStyleBackColor = true;
            // 
            // labelFrames
            // 
            this.labelFrames.AutoSize = true;
            this.labelFrames.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelFrames.Location = new System.Drawing.Point(3, 0);
            this.labelFrames.Name = "labelFrames";
            this.labelFrames.Size = new System.Drawing.Size(438, 20);
            this.labelFrames.TabIndex = 4;
            this.labelFrames.Text = "Frame 0/0";
            this.labelFrames.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panelAnimationTop
            // 
            this.panelAnimationTop.AutoSize = true;
            this.panelAnimationTop.ColumnCount = 2;
            this.panelAnimationTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.panelAnimationTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 116F));
            this.panelAnimationTop.Controls.Add(this.groupBoxShowBonesOrMesh, 1, 0);
            this.panelAnimationTop.Controls.Add(this.panelBvhAnimation, 0, 0);
            this.panelAnimationTop.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelAnimationTop.Location = new System.Drawing.Point(0, 494);
            this.panelAnimationTop.Name = "panelAnimationTop";
            this.panelAnimationTop.RowCount = 1;
            this.panelAnimationTop.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.panelAnimationTop.Size = new System.Drawing.Size(560, 60);
            this.panelAnimationTop.TabIndex = 3;
            // 
            // groupBoxShowBonesOrMesh
            // 
            this.groupBoxShowBonesOrMesh.Controls.Add(this.radioButtonShowMesh);
            this.groupBoxShowBonesOrMesh.Controls.Add(this.radioButtonShowSkeleton);
            this.groupBoxShowBonesOrMesh.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxShowBonesOrMesh.Location = new System.Drawing.Point(447, 3);
            this.groupBoxShowBonesOrMesh.Name = "groupBoxShowBonesOrMesh";
            this.groupBoxShowBonesOrMesh.Size = new System.Drawing.Size(110, 54);
            this.groupBoxShowBonesOrMesh.TabIndex = 9;
            this.groupBoxShowBonesOrMesh.TabStop = false;
            this.groupBoxShowBonesOrMesh.Text = "Show:";
            // 
            // radioButtonShowMesh
            // 
            this.radioButtonShowMesh.AutoSize = true;
            this.radioButtonShowMesh.Checked = true;
            this.radioButtonShowMesh.Dock = System.Windows.Forms.DockStyle.Left;
            this.radioButtonShowMesh.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.radioButtonShowMesh.Location = new System.Drawing.Point(3, 34);
            this.radioButtonShowMesh.Name = "radioButtonShowMesh";
            this.radioButtonShowMesh.Size = new System.Drawing.Size(49, 17);
            this.radioButtonShowMesh.TabIndex = 9;
            this.radioButtonShowMesh.TabStop = true;
            this.radioButtonShowMesh.Text = "Mesh";
            this.radioButtonShowMesh.UseVisualStyleBackColor = true;
            // 
            // radioButtonShowSkeleton
            // 
            this.radioButtonShowSkeleton.AutoSize = true;
            this.radioButtonShowSkeleton.Dock = System.Windows.Forms.DockStyle.Top;
            this.radioButtonShowSkeleton.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.radioButtonShowSkeleton.Location = new System.Drawing.Point(3, 16);
            this.radioButtonShowSkeleton.Name = "radioButtonShowSkeleton";
            this.radioButtonShowSkeleton.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.radioButtonShowSkeleton.Size = new System.Drawing.Size(104, 18);
            this.radioButtonShowSkeleton.TabIndex = 8;
            this.radioButtonShowSkeleton.Text = "Skeleton bones";
            this.radioButtonShowSkeleton.UseVisualStyleBackColor = true;
            // 
            // panelBvhAnimation
            // 
            this.panelBvhAnimation.Controls.Add(this.labelAnimations);
            this.panelBvhAnimation.Controls.Add(this.comboBoxAnimations);
            this.panelBvhAnimation.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelBvhAnimation.Location = new System.Drawing.Point(3, 3);
            this.panelBvhAnimation.Name = "panelBvhAnimation";
            this.panelBvhAnimation.Size = new System.Drawing.Size(438, 54);
            this.panelBvhAnimation.TabIndex = 7;
            // 
            // labelAnimations
            // 
            this.labelAnimations.AutoSize = true;
            this.labelAnimations.Location = new System.Drawing.Point(3, 8);
            this.labelAnimations.Name = "labelAnimations";
            this.labelAnimations.Size = new System.Drawing.Size(70, 13);
            this.labelAnimations.TabIndex = 7;
            this.labelAnimations.Text = "Animations 0:";
            // 
            // comboBoxAnimations
            // 
            this.comboBoxAnimations.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBoxAnimations.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAnimations.FormattingEnabled = true;
            this.comboBoxAnimations.Location = new System.Drawing.Point(6, 28);
            this.comboBoxAnimations.Name = "comboBoxAnimations";
            this.comboBoxAnimations.Size = new System.Drawing.Size(183, 21);
            this.comboBoxAnimations.TabIndex = 6;
            // 
            // progressBar1
            // 
            this.progressBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressBar1.ForeColor = Prinotix.Forms.VisualStyles.ThemeColors.AccentColor;
            this.progressBar1.Location = new System.Drawing.Point(0, 478);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(560, 16);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 2;
            this.progressBar1.Visible = false;
            // 
            // panZoomPictureBox
            // 
            this.panZoomPictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panZoomPictureBox.Image = null;
            this.panZoomPictureBox.Location = new System.Drawing.Point(0, 0);
            this.panZoomPictureBox.Name = "panZoomPictureBox";
            this.panZoomPictureBox.ShowText = false;
            this.panZoomPictureBox.ShowZoomIcon = true;
            this.panZoomPictureBox.Size = new System.Drawing.Size(560, 478);
            this.panZoomPictureBox.TabIndex = 1;
            this.panZoomPictureBox.Text = "panZoomPictureBox1";
            this.panZoomPictureBox.Visible = false;
            this.panZoomPictureBox.Zoom = 1F;
            // 
            // IesRenderViewport
            // 
            this.IesRenderViewport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.IesRenderViewport.Location = new System.Drawing.Point(0, 0);
            this.IesRenderViewport.Name = "IesRenderViewport";
            this.IesRenderViewport.Size = new System.Drawing.Size(560, 600);
            this.IesRenderViewport.TabIndex = 4;
            this.IesRenderViewport.Visible = false;
            // 
            // AssetViewer
            // 
            this.Controls.Add(this.panZoomPictureBox);
            this.Controls.Add(this.elementViewport);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.panelAnimationTop);
            this.Controls.Add(this.panelAnimation);
            this.Controls.Add(this.IesRenderViewport);
            this.Name = "AssetViewer";
            this.Size = new System.Drawing.Size(560, 600);
            this.panelAnimation.ResumeLayout(false);
            this.panelAnimation.PerformLayout();
            this.panelSound.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.trackBarVolume)).EndInit();
            this.panelAnimationPlay.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.AnimationSlider)).EndInit();
            this.panelAnimationTop.ResumeLayout(false);
            this.groupBoxShowBonesOrMesh.ResumeLayout(false);
            this.groupBoxShowBonesOrMesh.PerformLayout();
            this.panelBvhAnimation.ResumeLayout(false);
            this.panelBvhAnimation.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Animate images

        public enum Antialiasing
        {
            Low = 1,
            Medium = 2,
            High = 4,
        }

        public enum MediaType
        {
            Unknown = 0,
            Static = 1,
            AnimatedPicture = 2,
            Media = 3,
            Model = 4,
            IES = 5,
            /// <summary>The viewer program's name for Media (video and sound).</summary>
            Video = Media,
        }

        /// <summary>
        /// Resumes from the current frame when the animator already holds images and was playing.
        /// Otherwise it points the animator at FileName and loads frames according to the
        /// extension. IFL frames load asynchronously on the render thread; GIF, RPC and BIP frames
        /// load here.
        /// </summary>
        private void StartPlayAnimation()
        {
            if (animator == null)
            {
                animator = new Prinotix.Forms.ImageAnimator();
                animator.UpdateFrame += Animator_UpdateFrame;
                animator.FramesPerSecond = 3;
            }

            animator.Type = Prinotix.Forms.ImageAnimator.AnimationType.Loop;
            // _isAnimationStarted is set by StartAnimation before this call, so this branch
            // resumes a paused sequence without reloading its frames.
            if (_isAnimationStarted && animator.NumImages() > 0)
            {
                animator.Start(animator.CurrentFrame);
                return;
            }

            animator.Target = panZoomPictureBox;
            animator.File = FileName;
            panZoomPictureBox.EnableZoom = false;
            animator.Stop();

            List<Image> images = null;

            if (FileName.EndsWith(".gif", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    animator?.AddImage(Image.FromFile(FileName), true);
                    animator?.Start(0);
                }
                catch (Exception ex)
                {
                    Proxy.Logging.Instance.Error(ex, Proxy.Logging.GetCurrentMethod());
                }
            }
            else if (FileName.EndsWith(".ifl", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    if (_threadAnimateImagesRender == null)
                        InitAnimateImageThread();
                    else
                        _waitHandleImage?.Set();
                }
                catch (Exception ex)
                {
                    Proxy.Logging.Instance.Error(ex, Proxy.Logging.GetCurrentMethod());
                }
            }
            else if (Prinotix.Drawing.Thumbnail.Formats.IsMediaFormat(FileName))
            {
                animator.FramesPerSecond = 1.5;
            }
            else if (FileName.EndsWith(".rpc", StringComparison.OrdinalIgnoreCase))
            {
                images = Prinotix.Drawing.Thumbnail.GetRPCAnimation(FileName, new Size(512, 512), 75, out var numFrames);
                // Playback speed is scaled to the number of frames, then clamped to between 1 and
                // 15 fps. With 75 frames: 75 / 75 * 250 = 250, capped to 15. Without a frame
                // count, 1 fps is used.
                var fps = numFrames > 0 ? Math.Min(((double)(75) / numFrames) * 250, 15) : 1;
                if (fps < 1)
                    fps = 1;
                animator.FramesPerSecond = fps;
            }
            else if (FileName.EndsWith(".bip", StringComparison.OrdinalIgnoreCase))
            {
                animator.FramesPerSecond = 3;
                images = Prinotix.Drawing.Thumbnail.GetBipAnimation(FileName, new Size(512, 512));
            }

            if (images != null)
            {
                if (images.Count > 0)
                {
                    animator?.AddImages(images, true);
                    animator?.Start(0);
                }
            }
        }

        private void Animator_UpdateFrame(object sender, Prinotix.Forms.ImageAnimator.ImageAnimatorEventArgs e)
        {
            // Frame events for a file that is no longer shown are ignored. Those events can still
            // arrive after switching, because the animator outlives each file.
            if (Disposing || IsDisposed || animator == null || animator.File != FileName)
            {
                return;
            }

            panZoomPictureBox.Image = e.Image;
            // Set while the slider is moved from code, so that UpdateAnimation does not treat the
            // move as a user seek and restart the animator.
            _sliderChanged = true;
            // The maximum is reset only when it differs from the image count by more than 2. This
            // avoids adjusting the slider on every frame while IFL images are still being added.
            if (Math.Abs(AnimationSlider.Maximum - animator.NumImages()) > 2)
            {
                AnimationSlider.Maximum = Math.Max(animator.Duratation, animator.NumImages());
            }

            labelFrames.Text = string.Format(Prinotix.Manager.Localization.Properties.Resources.AssetViewer_Frame, (e.Frame + 1).ToString("0"), AnimationSlider.Maximum.ToString("0"));
            AnimationSlider.Value = e.Frame + 1;
            _sliderChanged = false;
        }

        /// <summary>
        /// The thread is created at most once per control. Later calls from StartPlayAnimation only
        /// signal _waitHandleImage. The null check is repeated inside the lock so that two callers
        /// racing past the first check still start a single thread.
        /// </summary>
        private void InitAnimateImageThread()
        {
            if (_threadAnimateImagesRender != null)
            {
                return;
            }

            bool lockWasTaken = false;
            try
            {
                // Make sure only one thread at a time will start the thread - prevent possible 2x Start
                Monitor.Enter(_lockObject, ref lockWasTaken);

                if (_threadAnimateImagesRender != null)
                    return;

                var thread = new Thread(() => { RenderAnimatedImage(); })
                {
                    IsBackground = true
                };
                // STA is set before Start, because the apartment state cannot change once the
                // thread is running.
                thread.SetApartmentState(ApartmentState.STA);
                _threadAnimateImagesRender = thread;
                _threadAnimateImagesRender.Start();
            }
            finally
            {
                if (lockWasTaken)
                    Monitor.Exit(_lockObject);
            }
        }

        /// <summary>
        /// Runs on the background STA thread started by InitAnimateImageThread. Each pass waits for
        /// the handle to be set, then rebuilds the frame list for whatever FileName holds at that
        /// moment. The loop ends only when the control is disposing or disposed.
        /// </summary>
        private void RenderAnimatedImage()
        {
            while (Disposing == false && IsDisposed == false)
            {
                _waitHandleImage?.WaitOne(Timeout.Infinite);
                // The handle is a manual-reset event, so it stays signalled until reset. Resetting
                // here makes the next pass wait for a new Set from StartPlayAnimation.
                _waitHandleImage?.Reset();

                if (Disposing || IsDisposed)
                {
                    break;
                }

                // FileName is copied once per pass so each step can compare against it. If the
                // user switches files mid-load, the comparisons fail and the pass stops adding
                // frames for the old file.
                var fileName = FileName;
                animator?.Stop();
                animator?.Clear();
                if (animator != null)
                {
                    try
                    {
                        animator.FramesPerSecond = 1.5;
                        List<string> files = Prinotix.Asset.IflFileManager.GetFrameFiles(fileName);
                        // With one existing frame file, the image is rendered larger and shown as
                        // a still picture. The animation panel is disabled, since there is nothing
                        // to step through.
                        if (files.Count == 1 && File.Exists(files[0]))
                        {
                            // Single frame optimization.
                            var message = string.Empty;
                            var singleImage = ThumbnailsRender.GetThumbnail(files[0], new Size(1600, 1600), ref message, true, true);
                            if (singleImage != null && FileName == fileName && !IsDisposed)
                            {
                                // Set to the control.
                                BeginInvoke(new MethodInvoker(() =>
                                    {
                                        if (FileName != fileName)
                                        {
                                            singleImage.Dispose();
                                            return;
                                        }

                                        panZoomPictureBox.Image = singleImage;
                                        panelAnimation.Enabled = false;
                                    }
                                ));
                            }

                            continue;
                        }

                        var count = 0;
                        foreach (var file in files)
                        {
                            // The animator's File is switched by StartPlayAnimation when another
                            // file is opened. Breaking here stops filling the animator with frames
                            // from the old file.
                            if (animator.File != fileName)
                            {
                                break;
                            }

                            if (!File.Exists(file))
                            {
                                // A missing frame file still takes a slot, so frame numbers keep
                                // lining up with the sequence entries.
                                var image = Prinotix.Forms.AssetViewer.Properties.ResourceImages.Missing_File;
                                animator?.AddImage(image, false);
                            }
                            else
                            {
                                var animationThumbPath = Dependents.GetThumbCacheFileName(file, out var valid);
                                // The cached thumbnail is used when it exists. Otherwise the frame
                                // file itself is rendered.
                                if (valid && !Prinotix.IO.AssetFile.Exists(animationThumbPath))
                                    animationThumbPath = file;
                                var animationMessage = string.Empty;
                                var size = new Size(512, 512);
                                var image = ThumbnailsRender.GetThumbnail(animationThumbPath, size,
                                    ref animationMessage, true, true);
                                if (animator.File == fileName)
                                {
                                    if (image != null)
                                    {
                                        animator?.AddImage(image, false);
                                    }
                                    // Playback starts once ten images have been processed, so a
                                    // long sequence begins animating before all frames are loaded.
                                    // The Start after the loop covers shorter lists.
                                    if (count == 10 && animator.File == fileName)
                                        animator.Start(0);
                                }
                                ++count;
                            }
                        }

                        // This restart runs after loading finishes, so the full frame count is in
                        // play. A file change during loading skips it.
                        if (animator?.File == fileName)
                        {
                            animator.Start(0);
                        }
                    }
                    catch (Exception ex)
                    {
                        Proxy.Logging.Instance.Error(ex, Proxy.Logging.GetCurrentMethod());
                    }
                }
            }
        }

        #endregion

        #region Sound controls

        private void TrackBarVolume_Scroll(object sender, EventArgs e)
        {
            if (_mediaPlayer != null)
                _mediaPlayer.Volume = trackBarVolume.Value;
        }

        private void PlayMedia()
        {
            _mediaPlayer?.Play();
            if (_mediaPlayer is { IsOpened: false })
            {
                System.Windows.Forms.MessageBox.Show(this, Prinotix.Manager.Localization.Properties.Resources.AssetViewer_OpenMediaError, Prinotix.Manager.Localization.Properties.Resources.AssetViewer_OpenMediaCaption);
                PauseMedia();
                return;
            }
            // Starting from the end rewinds to 0 first.
            if (AnimationSlider.Value == AnimationSlider.Maximum)
            {
                _mediaPlayer?.SeekTime(0);
            }

            _isAnimationStarted = true;
            buttonStart.BackgroundImage = ImageResources.stop_play;
        }

        private void PauseMedia()
        {
            _mediaPlayer?.Pause();
            _isAnimationStarted = false;
            buttonStart.BackgroundImage = ImageResources.start_play;
        }

        private void Player_MediaEnd(MediaPlayer player)
        {
            Invoke(new MethodInvoker(PauseMedia));
        }

        private void Player_FrameUpdated(MediaPlayer player, Bitmap bitmap, long frame)
        {
            UpdateFrame(frame);
            if (bitmap == null)
            {
                return;
            }

            // The previous frame bitmap is disposed before the new one is shown, so frames do not
            // pile up in memory.
            Invoke(new MethodInvoker(() =>
            {
                panZoomPictureBox.Image?.Dispose();
                panZoomPictureBox.Image = bitmap;
            }));
        }

        /// <summary>
        /// Marshals to the UI thread. The slider range is taken from the player's duration, and the
        /// position is clamped to it. The label is then formatted as elapsed / total.
        /// </summary>
        private void UpdateFrame(long currentTime)
        {
            Invoke(new MethodInvoker(() =>
            {
                var duration = (int)_mediaPlayer.Duration;
                if (AnimationSlider.Maximum != duration && duration > 0)
                {
                    AnimationSlider.Maximum = duration;
                    AnimationSlider.TickFrequency = AnimationSlider.Maximum / 100;
                }

                if (currentTime > AnimationSlider.Maximum)
                {
                    currentTime = AnimationSlider.Maximum;
                }

                labelFrames.Text = FormatTimeDisplay(currentTime, AnimationSlider.Maximum);
                AnimationSlider.Value = (int)currentTime;
            }));
        }

        /// <summary>
        /// Hours are shown only when the total is at least an hour. 125 of 3600 seconds gives
        /// "00:02:05 / 01:00:00", while 125 of 600 gives "02:05 / 10:00".
        /// </summary>
        private static string FormatTimeDisplay(long currentSeconds, long totalSeconds)
        {
            var current = TimeSpan.FromSeconds(currentSeconds);
            var total = TimeSpan.FromSeconds(totalSeconds);
            string currentStr, totalStr;

            if (total.TotalHours >= 1)
            {
                currentStr = $"{(int)current.TotalHours:D2}:{current.Minutes:D2}:{current.Seconds:D2}";
                totalStr = $"{(int)total.TotalHours:D2}:{total.Minutes:D2}:{total.Seconds:D2}";
            }
            else
            {
                currentStr = $"{current.Minutes:D2}:{current.Seconds:D2}";
                totalStr = $"{total.Minutes:D2}:{total.Seconds:D2}";
            }

            return currentStr + " / " + totalStr;
        }

        #endregion

        #region Loading

        /// <summary>
        /// Renders the camera view with 4 as the antialias argument and the viewer background at 96
        /// dpi. The result is returned as a GDI+ bitmap, or null on any failure.
        /// </summary>
        private System.Drawing.Image RenderToBitmap(BaseCamera camera, System.Drawing.Size desiredSize)
        {
            if (camera == null)
                return null;

            System.Drawing.Image image = null;
            try
            {
                camera.Refresh();

                var imageSource = camera.RenderToBitmap(desiredSize.Width, desiredSize.Height, 4, backgroundBrush, 96);
                if (imageSource != null)
                {
                    using var memStream = new MemoryStream();
                    var pngBitmapEncoder = new PngBitmapEncoder();
                    pngBitmapEncoder.Frames.Add(BitmapFrame.Create(imageSource));
                    pngBitmapEncoder.Save(memStream);
                    // A GDI+ bitmap needs its source stream to stay open. Copying into a new
                    // Bitmap detaches the result from the memory stream disposed below.
                    using var tempBitmap = new System.Drawing.Bitmap(memStream);
                    image = new System.Drawing.Bitmap(tempBitmap);
                }
            }
            catch
            {
            }

            return image;
        }

        /// <summary>
        /// This attribute lets the AccessViolationException catch below handle faults from native
        /// Assimp code on .NET Framework. Without it, such faults would end the process.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private bool Setup3DObjects(int attemps = 0)
        {
            StopAnimation();
            if (FileName == null)
            {
                return false;
            }

            // Returns false without loading when FileVersion.IsSupported rejects the file.
            if (!Drawing.Render.FileVersion.IsSupported(FileName))
                return false;

            using (var converter = new AssimpWpfImporter())
            {
                try
                {
                    Scene scene;
                    // The file is copied into memory with ReadWrite sharing, so a file held open
                    // by another program can still be read. The handle is released before
                    // conversion starts.
                    using (FileStream fs = System.IO.File.Open(FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                    using (MemoryStream ms = new MemoryStream())
                    {
                        fs.CopyTo(ms);
                        ms.Position = 0;
                        // import 3D model file
                        scene = Drawing.Render3D.ReadSceneSafe(converter, ms, FileName);
                        // A scene without meshes has nothing to show, so loading stops.
                        if (scene == null || scene.HasMeshes == false)
                        {
                            return false;
                        }
                    }
                    var myConverter = new MyAssimpWpfConverter();

                    // convert Assimp's model to WPF 3D model
                    Model3D model3D = myConverter.ConvertAssimpModel(scene, Prinotix.IO.AssetPath.GetDirectoryName(FileName),
                        (file) => Drawing.Render3D.TextureResolver.ResolveResource(file, Prinotix.IO.AssetPath.GetDirectoryName(FileName)));
                    if (model3D == null || scene.HasMeshes == false)
                    {
                        return false;
                    }

                    visual = model3D.CreateModelVisual3D();
                    if (visual == null)
                        return false;

                    // Rendering exceptions on the model's dispatcher are logged together with the
                    // file name.
                    if (visual.Dispatcher != null)
                        visual.Dispatcher.UnhandledException += Dispatcher_UnhandledException;

                    _viewport3D.Children.Add(visual);
                    if (_viewport3D?.Dispatcher != null)
                    {
                        // The handler is removed before it is added, so repeated loads leave one
                        // subscription.
                        _viewport3D.Dispatcher.UnhandledException -= Dispatcher_UnhandledException;
                        _viewport3D.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
                    }
                    AnimateScene(scene, myConverter);
                    // Models without textures or materials get a white diffuse material so they
                    // are not drawn unlit.
                    if (!scene.HasTextures && !scene.HasMaterials)
                    {
                        SetMaterial(visual.Content, true);
                    }

                    // The camera is reset to the defaults from SetUpWpf3D before fitting, so one
                    // model's orbit does not carry over to the next.
                    _targetCamera.TargetPosition = new Point3D(0, 0, 0);
                    _targetCamera.Distance = 1300;
                    _targetCamera.Heading = 30;
                    _targetCamera.Attitude = -20;
                    FitModelIntoView(visual);

                    progressBar1.Visible = false;
                    return true;
                }
                catch (AccessViolationException)
                {
                    // After an access violation the viewer is left as is. Other failures also hide
                    // all views.
                    panelAnimation.Visible = false;
                }
                catch (Exception)
                {
                    panelAnimation.Visible = false;
                    HideElements();
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the WPF scene: viewport, grid, bone layer, camera, mouse controller, view cube
        /// and save button. The camera and controllers join the root grid so they size with it.
        /// </summary>
        private System.Windows.Controls.Grid SetUpWpf3D()
        {
            _rootGrid = new System.Windows.Controls.Grid { Background = backgroundBrush };

            _viewport3D = new System.Windows.Controls.Viewport3D();
            _rootGrid.Children.Add(_viewport3D);

            var gridColor = System.Windows.Media.Color.FromRgb(50, 50, 50);
            wireGrid = new Prinotix.Drawing.SimpleGridVisual3D
            {
                HeightCellsCount = 20,
                WidthCellsCount = 20,
                LineThickness = 0.25,
                LineColor = gridColor
            };

            _viewport3D.Children.Add(wireGrid);

            BoneMarkersVisual3D = new ModelVisual3D();
            _viewport3D.Children.Add(BoneMarkersVisual3D);

            _targetCamera = new TargetPositionCamera
            {
                TargetPosition = new Point3D(0, 0, 0),
                Distance = 1300,
                Heading = 30,
                Attitude = -20,
                ShowCameraLight = ShowCameraLightType.Always,
                TargetViewport3D = _viewport3D
            };

            _rootGrid.Children.Add(_targetCamera);

            _mouseCameraController = new MouseCameraController
            {
                RotateCameraConditions = MouseCameraController.MouseAndKeyboardConditions.LeftMouseButtonPressed,
                MoveCameraConditions = MouseCameraController.MouseAndKeyboardConditions.RightMouseButtonPressed,
                TargetCamera = _targetCamera,
                EventsSourceElement = _rootGrid
            };

            _rootGrid.Children.Add(_mouseCameraController);

            var viewCubeBorderColor = System.Windows.Media.Colors.White;
            // Color.Multiply scales each channel. White times 5 is clamped at full intensity.
            viewCubeBorderColor = System.Windows.Media.Color.Multiply(viewCubeBorderColor, 5);
            var viewCubeCameraController = new ViewCubeCameraController
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                BorderBrush = new SolidColorBrush(viewCubeBorderColor),
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 220, 220, 220)),
                IsRotationCircleShown = false,
                CubeSize = 75,
                CubeEdgeSize = 10,
                IsHitTestVisible = true,
            };

            _rootGrid.Children.Add(viewCubeCameraController);

            System.Windows.Controls.ToolTip toolTip = new System.Windows.Controls.ToolTip
            {
                Content = "Save image",
                Background = new SolidColorBrush(gridColor),
                Foreground = new SolidColorBrush(System.Windows.Media.Colors.WhiteSmoke),
                OverridesDefaultStyle = true,
            };

            var imgSaveScreen = ImageResources.save_objects_to_file;
            controlSaveScreen = new System.Windows.Controls.Image
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Source = ConvertToImageSource(imgSaveScreen),
                Height = 24,
                Width = 24,
                Margin = new System.Windows.Thickness(10, 10, 5, 5),
                Cursor = System.Windows.Input.Cursors.Hand,
                Opacity = SAVE_SCREEN_OPACITY,
                ToolTip = toolTip
            };
            controlSaveScreen.MouseLeftButtonUp += SaveScreen_MouseLeftButtonUp;
            controlSaveScreen.MouseEnter += SaveScreen_MouseEnter;
            controlSaveScreen.MouseLeave += SaveScreen_MouseLeave;
            _rootGrid.Children.Add(controlSaveScreen);

            AddPanellBottom();
            return _rootGrid;
        }

        private void ClearViewport()
        {
            if (visual == null)
                return;

            _viewport3D.Children.Remove(visual);
            BoneMarkersVisual3D?.Children?.Clear();
            visual = null;
        }

        #region Scene animations

        /// <summary>
        /// The lighting rig is tagged with the class name, so it is added once and can be found and
        /// removed later. Scenes without skeletal animation, or whose first and last frames are
        /// within 0.01, disable the animation panel and remove the rig.
        /// </summary>
        private void AnimateScene(Assimp.Scene scene, MyAssimpWpfConverter converter)
        {
            if (_viewport3D.Children != null && !_viewport3D.Children.Any(obj => obj != null && obj.GetName() == nameof(AssetViewer)))
            {
                var lightingModel = new LightingRigVisual3D();
                lightingModel.SetName(nameof(AssetViewer));
                lightingModel.AmbientLightColor = System.Windows.Media.Colors.DarkBlue;
                lightingModel.KeyLightColor = System.Windows.Media.Colors.DarkSlateGray;
                lightingModel.FillLightColor = System.Windows.Media.Colors.DarkSlateGray;
                lightingModel.BackLightColor = System.Windows.Media.Colors.DarkSlateGray;
                lightingModel.SetKeyLightDirection(120, 160);
                _viewport3D.Children.Add(lightingModel);
            }

            if (_assimpAnimationController != null)
                _assimpAnimationController.AfterFrameUpdated -= AssimpAnimationController_AfterFrameUpdated;
            _assimpAnimationController = new AssimpAnimationController(scene, converter);

            if (_assimpAnimationController == null ||
                Math.Abs(_assimpAnimationController.FirstFrameNumber - _assimpAnimationController.LastFrameNumber) < 0.01 ||
                _assimpAnimationController.HasSkeletalAnimation == false)
            {
                // If no animation is present, disable the animation panel and remove the lights

                if (_viewport3D.Children != null)
                {
                    panelAnimation.Enabled = false;
                    foreach (Visual3D model in _viewport3D.Children.Where(obj => obj != null && obj.GetName() == nameof(AssetViewer)).ToArray())
                        _viewport3D.Children.Remove(model);
                }

                return;
            }

            panelAnimation.Visible = true;
            panelAnimation.Enabled = true;

            var animationController = new AnimationController();
            _assimpAnimationController.AutoReverse = false;
            _assimpAnimationController.AutoRepeat = true;

            // Get controller's properties and initialize animation UI with it
            labelAnimations.Text = string.Format(Prinotix.Manager.Localization.Properties.Resources.AssetViewer_Animations, scene.AnimationCount);

            comboBoxAnimations.Items.Clear();

            var animationNames = scene.Animations.Select(a => a.Name).ToList();

            comboBoxAnimations.Items.AddRange(animationNames.ToArray());
            // An animation named "Run" is selected first when present; otherwise the first one is.
            var runItemNumber = animationNames.IndexOf("Run");
            if (runItemNumber < 0)
                runItemNumber = 0;
            comboBoxAnimations.SelectedIndex = runItemNumber;

            // Enable Bones and Mesh by Default
            if (Path.GetExtension(FileName)?.ToLowerInvariant() == ".bvh")
            {
                groupBoxShowBonesOrMesh.Enabled = false;
            }
            else if (_assimpAnimationController.HasSkeletalAnimation)
            {
                groupBoxShowBonesOrMesh.Enabled = true;
            }
            else
            {
                groupBoxShowBonesOrMesh.Enabled = false;
                radioButtonShowMesh.Checked = true;
            }

            StartAnimation();
            // StartAnimation can return early and skip subscribing, so the frame callback is added
            // here as well.
            _assimpAnimationController.AfterFrameUpdated += AssimpAnimationController_AfterFrameUpdated;

            var imported3DModelTarget = new Visual3DAnimationNode(visual);
            animationController.AnimationNodes.Add(imported3DModelTarget);

            SetMaterial(visual.Content, false);
            SetupAnimationUI();
            UpdateBoneMarkersAndUI();

            // Fire Show bones or mesh as Default
            RadioButtonShowMesh_CheckedChanged(radioButtonShowMesh, EventArgs.Empty);

            animationController.StartAnimation();
        }

        private void RadioButtonShowMesh_CheckedChanged(object sender, EventArgs e)
        {
            BoneMarkersVisual3D.Children.Clear();

            if (!groupBoxShowBonesOrMesh.Enabled)
            {
                SetVisible(true);
                return;
            }

            if (_assimpAnimationController == null ||
                _assimpAnimationController.HasSkeletalAnimation == false ||
                radioButtonShowMesh.Checked)
            {
                SetVisible(true);
                return;
            }

            SetVisible(false);
        }

        private void SetVisible(bool visible)
        {
            if (visual?.Content == null)
            {
                return;
            }

            if (visible)
            {
                if (!_viewport3D.Children.Contains(visual))
                {
                    _viewport3D.Children.Add(visual);
                }
            }
            else
            {
                _viewport3D.Children.Remove(visual);
            }

            UpdateBoneMarkersAndUI();
        }

        private void ComboBoxAnimations_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBoxAnimations.Items.Count == 0)
                return;

            var selectedAnimationName = (string)comboBoxAnimations.SelectedItem;
            ChangeAnimationName(selectedAnimationName);
        }

        private void ChangeAnimationName(string animationName)
        {
            if (_assimpAnimationController == null)
                return;

            if (animationName == null)
            {
                _assimpAnimationController.SelectAnimation((Assimp.Animation)null);
            }
            else
            {
                _assimpAnimationController.SelectAnimation(animationName);
            }

            // Reached only when the controller is not animating after the switch. The UI is reset
            // to the new animation's frame range and playback restarts.
            if (_assimpAnimationController.IsAnimating == false)
            {
                _isAnimationStarted = false;
                SetupAnimationUI();
                StartAnimation();
            }
        }

        private void AssimpAnimationController_AfterFrameUpdated(object sender, EventArgs e)
        {
            UpdateBoneMarkersAndUI();
        }

        private void UpdateBoneMarkersAndUI()
        {
            if (_assimpAnimationController == null || double.IsNaN(_assimpAnimationController.CurrentFrameNumber))
                return;

            UpdateAnimationUI(_assimpAnimationController.CurrentFrameNumber);

            // If we have defined skeletal animation, we can show bones
            if (_assimpAnimationController.HasSkeletalAnimation && radioButtonShowSkeleton.Checked)
            {
                // When removing or adding many Visual3D objects,
                // it is much faster to use Viewport3D.BeginInit ... EndInit
                _viewport3D.BeginInit();

                BoneMarkersVisual3D.Children.Clear();
                foreach (var skeleton in _assimpAnimationController.Skeletons)
                {
                    AddBoneMarkers(skeleton.RootSkeletonNode, 1);
                }

                _viewport3D.EndInit();
            }
        }

        /// <summary>
        /// Draws a red line from each bone to its parent. Lines are skipped at level 2, the root's
        /// direct children. Thickness shrinks with depth: level 1 is 8, level 3 is 4, and from
        /// level 4 on it stays 2.
        /// </summary>
        private void AddBoneMarkers(SkeletonNode skeletonNode, int level)
        {
            if (skeletonNode.Parent != null && level != 2)
            {
                var previousBoneTransform = skeletonNode.Parent.CurrentWorldMatrix;
                var currentBoneTransform = skeletonNode.CurrentWorldMatrix;

                var lineVisual = new LineVisual3D
                {
                    StartPosition = new Point3D(previousBoneTransform.OffsetX, previousBoneTransform.OffsetY,
                        previousBoneTransform.OffsetZ),
                    EndPosition = new Point3D(currentBoneTransform.OffsetX, currentBoneTransform.OffsetY,
                        currentBoneTransform.OffsetZ),
                    LineThickness = Math.Max(2, (5 - level) * 2),
                    LineColor = System.Windows.Media.Colors.Red,
                    EndLineCap = Ab3d.Common.Models.LineCap.Round
                };

                BoneMarkersVisual3D.Children.Add(lineVisual);
            }

            foreach (SkeletonNode childNode in skeletonNode.Children)
            {
                AddBoneMarkers(childNode, level + 1);
            }
        }

        /// <summary>
        /// For models this resumes the Assimp controller. After a pause it restarts from the
        /// slider's frame. Other media go through StartPlayAnimation. Repeated calls while running
        /// do nothing.
        /// </summary>
        private void StartAnimation()
        {
            if (CurrentMedia == MediaType.Model)
            {
                if (_isAnimationStarted || _assimpAnimationController == null)
                    return;

                _isAnimationStarted = true;

                _assimpAnimationController.AfterFrameUpdated -= AssimpAnimationController_AfterFrameUpdated;
                if (_assimpAnimationController.IsAnimationPaused)
                {
                    _assimpAnimationController.StopAnimation();

                    _assimpAnimationController.FrameNumberOffset = AnimationSlider.Value;
                }
                _assimpAnimationController.AfterFrameUpdated += AssimpAnimationController_AfterFrameUpdated;
                _assimpAnimationController.StartAnimation();
            }
            else
            {
                if (_isAnimationStarted)
                    return;

                _isAnimationStarted = true;
                StartPlayAnimation();
            }

            buttonStart.BackgroundImage = ImageResources.stop_play;
        }

        /// <summary>
        /// The image animator is stopped every time. The rest runs only when playback was flagged
        /// as started.
        /// </summary>
        private void StopAnimation()
        {
            animator?.Stop();
            if (!_isAnimationStarted)
            {
                return;
            }

            _isAnimationStarted = false;
            PauseMedia();
            _assimpAnimationController?.PauseAnimation();
            buttonStart.BackgroundImage = ImageResources.start_play;
        }

        private void SetupAnimationUI()
        {
            if (_assimpAnimationController == null)
                return;

            AnimationSlider.Minimum = (int)_assimpAnimationController.FirstFrameNumber;
            AnimationSlider.Maximum = (int)_assimpAnimationController.LastFrameNumber;
            _lastUIFrameNumber = double.MinValue;
            UpdateAnimationUI(AnimationSlider.Minimum);
        }

        /// <summary>
        /// Updates are skipped when the frame moved less than FramesPerSecond / 100, which is 0.3
        /// at 30 fps. This limits label and slider work per frame. With snap camera on, the camera
        /// follows the model's bounds.
        /// </summary>
        private void UpdateAnimationUI(double currentFrameNumber)
        {
            if (_assimpAnimationController == null || visual == null || Visible == false)
                return;

            var frameThreshold = _assimpAnimationController.FramesPerSecond / 100;
            if (Math.Abs(_lastUIFrameNumber - currentFrameNumber) < frameThreshold)
                return;

            labelFrames.Text = string.Format(Prinotix.Manager.Localization.Properties.Resources.AssetViewer_Frame, currentFrameNumber.ToString("0"),
                AnimationSlider.Maximum.ToString("0"));
            AnimationSlider.Value = (int)currentFrameNumber;
            _lastUIFrameNumber = currentFrameNumber;

            if (checkBoxSnapCamera.Checked == false)
                return;

            Point3D newTargetPosition = visual.Content.Bounds.GetCenterPosition();
            _targetCamera.TargetPosition = newTargetPosition;
        }

        private void AnimationSlider_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (CurrentMedia != MediaType.Media)
            {
                StopAnimation();
            }
        }

        private void AnimationSlider_Scroll(object sender, EventArgs e)
        {
            UpdateAnimation(AnimationSlider.Value);
        }

        /// <summary>
        /// Models seek only while paused, and only when the target is more than 0.1 frames from the
        /// current one. Media seeks by time. Image sequences honour _sliderChanged so that
        /// code-driven slider moves are not fed back.
        /// </summary>
        private void UpdateAnimation(double newValue)
        {
            /* Disable while animation is started, but enabled while paused. */
            if (CurrentMedia == MediaType.Model)
            {
                if (_isAnimationStarted)
                {
                    return;
                }

                if (_assimpAnimationController != null &&
                    Math.Abs(_assimpAnimationController.CurrentFrameNumber - newValue) > 0.1)
                {
                    _assimpAnimationController.GoToFrame(newValue);
                }
            }
            else if (CurrentMedia == MediaType.Media)
            {
                _mediaPlayer.SeekTime((long)newValue);
            }
            else if (CurrentMedia == MediaType.AnimatedPicture)
            {
                if (animator != null && 
                    _sliderChanged == false &&
                    Math.Abs(animator.CurrentFrame - newValue) > 0.1)
                {
                    _sliderChanged = true;
                    if (_isAnimationStarted)
                        animator.Start((int) newValue);
                    else
                        animator.SetFrame((int) newValue);
                    _sliderChanged = false;
                }
            }
        }

        /// <summary>
        /// AutoPlay follows the user's last choice, so the next file opened plays or stays paused
        /// to match it.
        /// </summary>
        private void buttonStart_Click(object sender, EventArgs e)
        {
            if (_mediaPlayer is { IsOpened: true })
            {
                if (_mediaPlayer.Paused)
                {
                    AutoPlay = true;
                    PlayMedia();
                }
                else
                {
                    AutoPlay = false;
                    PauseMedia();
                }
            }
            else
            {
                if (_isAnimationStarted)
                {
                    AutoPlay = false;
                    StopAnimation();
                }
                else
                {
                    AutoPlay = true;
                    StartAnimation();
                }
            }
        }

        /// <summary>
        /// With auto, materials are collected and duplicates by color are dropped. The model is
        /// whitened only if fewer than two distinct materials remain, so multi-material models keep
        /// their colors. Without auto, every diffuse material turns white.
        /// </summary>
        private static void SetMaterial(System.Windows.Media.Media3D.Model3D rootModel3D, bool auto = false)
        {
            if (rootModel3D == null)
            {
                return;
            }

            var valid = true;

            List<System.Windows.Media.Media3D.Material> materials = new List<System.Windows.Media.Media3D.Material>();
            if (auto)
            {
                valid = false;

                rootModel3D.IterateGeometryModel3DObjects(
                    null, (model3D, transform3D) =>
                    {
                        if (model3D?.Material != null && !materials.Contains(model3D.Material) &&
                            !materials.Any(mat => AreMaterialsEqual(mat, model3D.Material)))
                        {
                            materials.Add(model3D.Material);
                        }
                    });

                if (materials.Count < 2)
                {
                    valid = true;
                }
            }

            if (!valid)
            {
                return;
            }

            var diffuseMaterial = new System.Windows.Media.Media3D.DiffuseMaterial
            {
                AmbientColor = System.Windows.Media.Colors.White,
                Brush = new SolidColorBrush(System.Windows.Media.Colors.White)
            };

            rootModel3D.IterateGeometryModel3DObjects(
                null, (model3D, transform3D) =>
                {
                    if (model3D != null)
                    {
                        if (model3D.Material == null)
                        {
                            // One shared material instance fills every part that has none.
                            model3D.Material = diffuseMaterial;
                        }
                        else
                        {
                            var dm = model3D.Material as System.Windows.Media.Media3D.DiffuseMaterial;
                            if (dm != null)
                            {
                                dm.Color = System.Windows.Media.Colors.White;
                                dm.Brush = new SolidColorBrush(System.Windows.Media.Colors.White);
                            }
                        }
                    }
                });
        }

        private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Proxy.Logging.Instance.Info(FileName);
            Proxy.Logging.Instance.Fatal(e.Exception);
        }

        /// <summary>
        /// Fits a 3D model into the viewport by automatically adjusting the camera
        /// to frame the entire content of the model. The target position is set to the center
        /// of the model, and the camera distance is computed based on the bounding box to ensure
        /// the whole model is visible. Also updates the grid visualization.
        /// </summary>
        /// <param name="model3D">The root 3D model visual to fit into view.</param>
        private void FitModelIntoView(ModelVisual3D model3D)
        {
            if (model3D?.Content == null)
                return;

            // Get the bounding rectangle of the model in world space
            var modelRect3D = model3D.Content.Bounds;

            // Compute the center of the bounding box to use as the camera's target
            var modelCenterPos = modelRect3D.GetCenterPosition();

            // Calculate the diagonal length of the bounding box (used for camera distance)
            double size = Math.Sqrt(
                modelRect3D.SizeX * modelRect3D.SizeX + 
                modelRect3D.SizeY * modelRect3D.SizeY + 
                modelRect3D.SizeZ * modelRect3D.SizeZ
            );

            // If the model has no size (e.g. empty geometry), fallback to a default distance
            if (size == 0)
                size = 100;

            // Suppress updates while modifying camera properties for performance
            _targetCamera.BeginInit();

            // Set camera target to the center of the model
            _targetCamera.TargetPosition = modelCenterPos;

            // Set a safe distance from the center that ensures the full model is visible
            _targetCamera.Distance = size * 1.95;

            // Resume camera updates
            _targetCamera.EndInit();

            // Update grid visual to fit the model’s presentation
            wireGrid.UpdateGridForModel(modelRect3D);
        }


        /// <summary>
        /// Adds the Assimp export-format description to the file name. BVH has a fixed label. Other
        /// formats without a description show the bare name.
        /// </summary>
        private static string GetDescription(string file)
        {
            if (string.IsNullOrWhiteSpace(file))
                return string.Empty;

            var name = Path.GetFileName(file);
            var ext = Path.GetExtension(file).ToLowerInvariant().TrimStart('.');
            var format = AssimpLibrary.Instance.GetExportFormatDescriptions()
                .FirstOrDefault(f => ext.Equals(f.FileExtension));
            if (string.IsNullOrWhiteSpace(format?.Description))
            {
                if (ext == "bvh")
                {
                    string description = "Biovision Hierarchical Data";
                    return $"{name} ({description})";
                }
                return name;
            }

            return $"{name} ({format.Description})";
        }

        /// <summary>
        /// Material instances are equal when they are the same object. Two diffuse materials are
        /// equal when both Color and AmbientColor match. Any other pair is unequal.
        /// </summary>
        internal static bool AreMaterialsEqual(System.Windows.Media.Media3D.Material mat1, System.Windows.Media.Media3D.Material mat2)
        {
            if (mat1 == mat2)
            {
                return true;
            }

            if (!(mat1 is System.Windows.Media.Media3D.DiffuseMaterial m1 && mat2 is System.Windows.Media.Media3D.DiffuseMaterial m2))
            {
                return false;
            }

            return m1.Color == m2.Color && m1.AmbientColor == m2.AmbientColor;
        }

        #endregion

        #endregion
    }
}
