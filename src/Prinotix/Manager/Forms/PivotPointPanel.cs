/*
 * Shows a cube diagram with 27 flat pivot buttons over it, and keeps track of which button the
 * user has committed to. InitializeComponent builds the buttons and the image list.
 * PivotPlace_Load then moves each button's image key into its Tag and wires the mouse and check
 * handlers, so the grid background shows the image and the button does not. Hovering checks a
 * button, CheckedChanged swaps in that button's background, and leaving restores the button held
 * in _activePivot, or the empty diagram when there is none. A click stores the button and raises
 * ActivePivotClick. Callers read ActivePivot or ActivePivotTitle, and GetImage renders the whole
 * panel into a scaled bitmap.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Prinotix.Manager.Forms.Properties;

namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// Panel that picks one of the pivot buttons over a cube diagram. The grid background shows the
    /// picture for the hovered or chosen button, and the buttons themselves draw no image.
    /// </summary>
    public class PivotPointPanel : Panel
    {
        /// <summary>
        /// Raised by buttonClose_Click with this panel as sender and empty event args.
        /// </summary>
        public event EventHandler Close;
        /// <summary>
        /// Raised only for a mouse click on a pivot button. ActivatePivot sets a choice in code
        /// without raising it.
        /// </summary>
        public event EventHandler ActivePivotClick;

        /// <summary>
        /// This is the committed choice, set only by a click or ActivatePivot, and null means none.
        /// A button's Checked state also follows the mouse on hover, so Checked alone does not mean
        /// selected.
        /// </summary>
        private RadioButton _activePivot = null;

        /// <summary>
        /// Passes a null name, so no pivot is committed and the empty diagram stays in the
        /// background.
        /// </summary>
        public PivotPointPanel() : this(null) { }

        /// <summary>
        /// activePivot is a button Name such as "PivotCenter", the same form that ActivePivot
        /// returns.
        /// </summary>
        public PivotPointPanel(string activePivot)
        {
            // This must run first, because PivotPlace_Load, SetupImageList and the lines below use
            // panelPivotGrid and imageList1, which are created here.
            InitializeComponent();
            // These styles cut flicker when the background image is swapped on every hover.
            // UpdateStyles applies them.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.UpdateStyles();

            // This must run before ActivatePivot. Checking a button raises CheckedChanged, which
            // reads the Tag that is filled in here.
            PivotPlace_Load();
            // The image list already holds the designer images at this point, and this call
            // appends further images to it.
            SetupImageList();
            // The key "pivot_empty" exists only after SetupImageList names it. A valid pivot
            // passed in replaces this image on the next line.
            panelPivotGrid.BackgroundImage = imageList1.Images["pivot_empty"];
            
            // set active pivot if provided
            ActivatePivot(activePivot);
            // Each time the panel is shown or hidden, its background colour is copied down to its
            // children.
            VisibleChanged += PivotPointPanel_VisibleChanged;
            // A change of colour is pushed to the direct children the same way as a change of
            // visibility.
            BackColorChanged += PivotPointPanel_VisibleChanged;
        }

        /// <summary>
        /// This is wired to both VisibleChanged and BackColorChanged, so the name reflects only one
        /// of its two uses.
        /// </summary>
        private void PivotPointPanel_VisibleChanged(object sender, EventArgs e)
        {
            // Only direct children are reached. panelPivotGrid takes the colour, replacing its
            // designer value of (65, 65, 65), but its buttons keep their transparent back colour.
            foreach(Control child in Controls)
            {
                child.BackColor = BackColor;
            }
        }

        /// <summary>
        /// A null, blank or unknown name leaves the current choice unchanged. Only direct children
        /// of panelPivotGrid are searched, and a match must be a RadioButton.
        /// </summary>
        public void ActivatePivot(string activePivot)
        {
            if (!String.IsNullOrWhiteSpace(activePivot))
            {
                // Passing false limits the search to panelPivotGrid's own children. An empty array
                // means no match.
                var control = this.panelPivotGrid.Controls.Find(activePivot, false);
                if (control.Length > 0)
                {
                    // A child with a matching name that is not a RadioButton makes this cast throw
                    // InvalidCastException.
                    this._activePivot = (RadioButton)control[0];
                    // Checking raises CheckedChanged, which sets the background. If the button is
                    // already checked, no event is raised and the background is left as it is.
                    this._activePivot.Checked = true;
                }
            }
        }

        /// <summary>
        /// A null control shows the empty diagram. Otherwise the control's Tag must hold an image
        /// key, or ToString throws.
        /// </summary>
        private void UpdatePivot(Control control)
        {
            // A null control is what callers pass when _activePivot is unset.
            if (control == null)
            {
                this.panelPivotGrid.BackgroundImage = imageList1.Images["pivot_empty"];
                return;
            }

            // ImageList's string indexer returns null for an unknown key, and a null background
            // leaves only the back colour showing.
            this.panelPivotGrid.BackgroundImage = imageList1.Images[control.Tag.ToString()];
        }

        /// <summary>
        /// The panel raises MouseLeave when the pointer moves onto one of its buttons. The preview
        /// is kept unless the pointer has really left the panel's client area.
        /// </summary>
        private void PanelPivotGrid_MouseLeave(object sender, EventArgs e)
        {
            // MousePosition is in screen coordinates, so it is converted first. Example: a grid at
            // screen (100,100) sized 256x256 with the mouse at (150,300) gives client (50,200),
            // which is inside, so the method returns early.
            if (this.panelPivotGrid.ClientRectangle.Contains(this.panelPivotGrid.PointToClient(Control.MousePosition)))
            {
                return;
            }

            // Restores the committed button's image, or the empty diagram through UpdatePivot's
            // null branch.
            this.UpdatePivot(this._activePivot);
        }

        /// <summary>
        /// The last image added is named "pivot_empty". Every image is drawn
        /// at the size of sphere_1.
        /// </summary>
        private void SetupImageList()
        {
            // 32-bit depth keeps the alpha channel of the PNG images, so their transparent areas
            // survive.
            this.imageList1.ColorDepth = ColorDepth.Depth32Bit;
            this.imageList1.ImageSize = ResourceImages.sphere_1.Size;
            this.imageList1.TransparentColor = Color.Transparent;
            this.imageList1.Images.Add(ResourceImages.sphere_1);
            this.imageList1.Images.Add(ResourceImages.sphere_2);
            this.imageList1.Images.Add(ResourceImages.sphere_3);
            this.imageList1.Images.Add(ResourceImages.sphere_4);
            this.imageList1.Images.Add(ResourceImages.sphere_5);
            this.imageList1.Images.Add(ResourceImages.sphere_6);
            this.imageList1.Images.Add(ResourceImages.sphere_7);
            this.imageList1.Images.Add(ResourceImages.sphere_8);
            this.imageList1.Images.Add(ResourceImages.sphere_9);
            this.imageList1.Images.Add(ResourceImages.sphere_10);
            this.imageList1.Images.Add(ResourceImages.sphere_11);
            this.imageList1.Images.Add(ResourceImages.sphere_12);
            this.imageList1.Images.Add(ResourceImages.sphere_13);
            this.imageList1.Images.Add(ResourceImages.sphere_14);
            this.imageList1.Images.Add(ResourceImages.sphere_15);
            this.imageList1.Images.Add(ResourceImages.sphere_16);
            this.imageList1.Images.Add(ResourceImages.sphere_17);
            this.imageList1.Images.Add(ResourceImages.sphere_18);
            this.imageList1.Images.Add(ResourceImages.sphere_19);
            this.imageList1.Images.Add(ResourceImages.sphere_20);
            this.imageList1.Images.Add(ResourceImages.sphere_21);
            this.imageList1.Images.Add(ResourceImages.sphere_22);
            this.imageList1.Images.Add(ResourceImages.sphere_23);
            this.imageList1.Images.Add(ResourceImages.sphere_24);
            this.imageList1.Images.Add(ResourceImages.sphere_25);
            this.imageList1.Images.Add(ResourceImages.sphere_26);
            this.imageList1.Images.Add(ResourceImages.sphere_27);
            // This must stay the last Add, because its key is assigned by counting back from the
            // end.
            this.imageList1.Images.Add(ResourceImages.pivot_empty);

            // Key names are set by position, so this order must match the Add calls above.
            this.imageList1.Images.SetKeyName(0, "sphere_1.png");
            this.imageList1.Images.SetKeyName(1, "sphere_2.png");
            this.imageList1.Images.SetKeyName(2, "sphere_3.png");
            this.imageList1.Images.SetKeyName(3, "sphere_4.png");
            this.imageList1.Images.SetKeyName(4, "sphere_5.png");
            this.imageList1.Images.SetKeyName(5, "sphere_6.png");
            this.imageList1.Images.SetKeyName(6, "sphere_7.png");
            this.imageList1.Images.SetKeyName(7, "sphere_8.png");
            this.imageList1.Images.SetKeyName(8, "sphere_9.png");
            this.imageList1.Images.SetKeyName(9, "sphere_10.png");
            this.imageList1.Images.SetKeyName(10, "sphere_11.png");
            this.imageList1.Images.SetKeyName(11, "sphere_12.png");
            this.imageList1.Images.SetKeyName(12, "sphere_13.png");
            this.imageList1.Images.SetKeyName(13, "sphere_14.png");
            this.imageList1.Images.SetKeyName(14, "sphere_15.png");
            this.imageList1.Images.SetKeyName(15, "sphere_16.png");
            this.imageList1.Images.SetKeyName(16, "sphere_17.png");
            this.imageList1.Images.SetKeyName(17, "sphere_18.png");
            this.imageList1.Images.SetKeyName(18, "sphere_19.png");
            this.imageList1.Images.SetKeyName(19, "sphere_20.png");
            this.imageList1.Images.SetKeyName(20, "sphere_21.png");
            this.imageList1.Images.SetKeyName(21, "sphere_22.png");
            this.imageList1.Images.SetKeyName(22, "sphere_23.png");
            this.imageList1.Images.SetKeyName(23, "sphere_24.png");
            this.imageList1.Images.SetKeyName(24, "sphere_25.png");
            this.imageList1.Images.SetKeyName(25, "sphere_26.png");
            this.imageList1.Images.SetKeyName(26, "sphere_27.png");
            // Count - 1 points at the last image whatever number of images came before it, so
            // pivot_empty always names the final one.
            this.imageList1.Images.SetKeyName(this.imageList1.Images.Count - 1, "pivot_empty");


        }
        /// <summary>
        /// Every child of panelPivotGrid is cast to RadioButton, so any other control added there
        /// throws.
        /// </summary>
        private void PivotPlace_Load()
        {
            // The leave handler is attached here, not in InitializeComponent, so it exists only
            // after this method runs.
            this.panelPivotGrid.MouseLeave += PanelPivotGrid_MouseLeave;

            foreach (RadioButton control_ in this.panelPivotGrid.Controls)
            {
                // The image key moves into Tag and ImageKey is cleared. The button stops drawing
                // its own image, and the key is used to swap the grid background instead. Any Tag
                // set earlier is replaced.
                control_.Tag = control_.ImageKey;
                control_.ImageKey = string.Empty;
                // Handlers are added once per construction. Calling this method again would attach
                // each handler twice.
                control_.CheckedChanged += Control_CheckedChanged;
                control_.MouseHover += Control_MouseHover;
                control_.MouseLeave += Control_MouseLeave;
                control_.MouseClick += Control_MouseClick;
                // These settings are applied to every button, not just in the designer, so no
                // hover, press or checked colour is ever painted over the diagram.
                control_.FlatAppearance.BorderSize = 0;
                control_.FlatAppearance.CheckedBackColor = Color.Transparent;
                control_.FlatAppearance.MouseDownBackColor = Color.Transparent;
                control_.FlatAppearance.MouseOverBackColor = Color.Transparent;
                control_.UseCompatibleTextRendering = true;
                // With Anchor None, a button moves by half of any change in panel size. This keeps
                // it placed around the centre, where the zoomed background stays, but buttons do
                // not scale.
                control_.Anchor = AnchorStyles.None;
            }
        }

        /// <summary>
        /// The panel is drawn at its own size and then scaled. For example, a 256x256 panel asked
        /// for 64x64 is shrunk four times. The caller owns and disposes the returned bitmap, and a
        /// zero size throws from the Bitmap constructor.
        /// </summary>
        public Bitmap GetImage(int width, int height)
        {
            // The capture uses the panel's current size and is disposed when the block ends. A
            // zero panel width or height throws here, just as a zero target size does.
            using (Bitmap screenshot = new Bitmap(this.Width, this.Height))
            {
                // DrawToBitmap paints the control and its children, so the buttons and the current
                // background image are both captured.
                this.DrawToBitmap(screenshot, new Rectangle(Point.Empty, this.Size));
                // This bitmap is not inside a using block because it is returned to the caller.
                Bitmap newImage = new Bitmap(width, height);
                using (Graphics graphicsHandle = Graphics.FromImage(newImage))
                {
                    // Bicubic interpolation smooths the result when a large capture is shrunk.
                    graphicsHandle.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphicsHandle.CompositingQuality = CompositingQuality.HighQuality;
                    // The capture is stretched to exactly width by height, with no aspect
                    // correction. For example, a 256x256 panel drawn at 128x64 is halved
                    // horizontally and quartered vertically.
                    graphicsHandle.DrawImage(screenshot, 0, 0, width, height);
                    return newImage;
                }
            }
        }

        /// <summary>
        /// This returns the button Name, or an empty string when nothing is chosen.
        /// </summary>
        public string ActivePivot
        {
            get
            {
                if (this._activePivot == null)
                {
                    return string.Empty;
                }

                // Passing this Name back to ActivatePivot restores the same choice.
                return this._activePivot.Name;
            }
        }

        /// <summary>
        /// A name without a case below gives an empty string, the same as no choice.
        /// </summary>
        public string ActivePivotTitle
        {
            get
            {
                if (this._activePivot == null)
                {
                    return string.Empty;
                }

                var val = string.Empty;
                // Titles come from this switch, not from the designer Tag text, because
                // PivotPlace_Load overwrites every Tag with the image key. There is one case per
                // button, for example PivotCenterTop gives "Top-Center".
                switch (this._activePivot.Name)
                {
                    case "PivotCenter":
                        val = "Center";
                        break;
                    case "PivotCenterBack":
                        val = "Back-Center";
                        break;
                    case "PivotCenterFront":
                        val = "Front-Center";
                        break;
                    case "PivotLeftBottomBack":
                        val = "Bottom-Back-Left";
                        break;
                    case "PivotBackBottomMiddle":
                        val = "Bottom-Back-Middle";
                        break;
                    case "PivotRightMiddleBack":
                        val = "Back-Right-Middle";
                        break;
                    case "PivotRightTopBack":
                        val = "Top-Back-Right";
                        break;
                    case "PivotBackTopMiddle":
                        val = "Back-Top-Middle";
                        break;
                    case "PivotLeftTopBack":
                        val = "Top-Back-Left";
                        break;
                    case "PivotFrontTopRight":
                        val = "Front-Top-Right";
                        break;
                    case "PivotFrontMiddleRight":
                        val = "Front-Right-Middle";
                        break;
                    case "PivotFrontBottomRight":
                        val = "Bottom-Front-Right";
                        break;
                    case "PivotLeftTopMiddle":
                        val = "Top-Left-Middle";
                        break;
                    case "PivotCenterTop":
                        val = "Top-Center";
                        break;
                    case "PivotCenterLeft":
                        val = "Left-Center";
                        break;
                    case "PivotLeftMiddleBack":
                        val = "Back-Left-Middle";
                        break;
                    case "PivotRightBottomMiddle":
                        val = "Bottom-Right-Middle";
                        break;
                    case "PivotRightTopMiddle":
                        val = "Top-Right-Middle";
                        break;
                    case "PivotCenterRight":
                        val = "Right-Center";
                        break;
                    case "PivotRightBottomBack":
                        val = "Bottom-Back-Right";
                        break;
                    case "PivotFrontMiddleLeft":
                        val = "Front-Left-Middle";
                        break;
                    case "PivotFrontTopLeft":
                        val = "Front-Top-Left";
                        break;
                    case "PivotLeftBottomMiddle":
                        val = "Bottom-Left-Middle";
                        break;
                    case "PivotCenterBottom":
                        val = "Bottom-Center";
                        break;
                    case "PivotFrontTopMiddle":
                        val = "Front-Top-Middle";
                        break;
                    case "PivotFrontBottomMiddle":
                        val = "Bottom-Front-Middle";
                        break;
                    case "PivotFrontBottomLeft":
                        val = "Bottom-Front-Left";
                        break;
                }
                return val;
            }
        }

        /// <summary>
        /// Hovering checks the button under the pointer, which unchecks its siblings. On leaving,
        /// the committed button is checked again, or the preview is cleared when there is none.
        /// </summary>
        private void Control_MouseLeave(object sender, EventArgs e)
        {
            // Only pivot buttons get this handler, so the cast holds.
            var control_ = (RadioButton)sender;
            if (this._activePivot != null)
            {
                // When the pointer leaves the committed button itself, nothing changes and it
                // stays checked.
                if (this._activePivot != control_)
                {
                    // Example: with PivotCenter committed, hovering PivotCenterTop checks it and
                    // shows its image. Leaving re-checks PivotCenter, whose CheckedChanged puts
                    // its image back.
                    this._activePivot.Checked = true;
                }
            }
            else
            {
                // Unchecking raises CheckedChanged, which shows this button's image again. The
                // UpdatePivot(null) call must come after it so that the empty diagram wins.
                control_.Checked = false;
                UpdatePivot(null);
            }

        }

        /// <summary>
        /// _activePivot is set before the event is raised, so handlers read the clicked button from
        /// ActivePivot and ActivePivotTitle.
        /// </summary>
        private void Control_MouseClick(object sender, MouseEventArgs e)
        {
            var control_ = (RadioButton)sender;
            // Keyboard focus moves from the clicked button to the panel.
            this.Focus();
            this._activePivot = control_;
            // Without subscribers the click still updates _activePivot.
            if (this.ActivePivotClick != null)
            {
                this.ActivePivotClick(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This runs both when a button gains its check and when it loses it, and shows the
        /// sender's image either way.
        /// </summary>
        private void Control_CheckedChanged(object sender, EventArgs e)
        {
            var control_ = (RadioButton)sender;
            this.panelPivotGrid.BackgroundImage = imageList1.Images[control_.Tag.ToString()];
        }
        /// <summary>
        /// Checking on hover is what drives the preview through CheckedChanged.
        /// </summary>
        private void Control_MouseHover(object sender, EventArgs e)
        {
            var control_ = (RadioButton)sender;
            // MouseHover is raised only once the pointer rests on the button, so a quick pass over
            // it shows no preview. Checking it unchecks the other buttons in panelPivotGrid.
            control_.Checked = true;
        }
        private void buttonClose_Click(object sender, EventArgs e)
        {
            if (this.Close != null)
            {
                this.Close(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// imageList1 and toolTip1 were created inside components, so disposing it releases them.
        /// The child controls are disposed by the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is null only if InitializeComponent never ran.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the 27 images keyed "sphere_1.png" to "sphere_27.png" and the 27 buttons, each
        /// 27x27 at a fixed spot in a 256x256 grid, with an ImageKey naming its picture. Any Tag
        /// set here is replaced by PivotPlace_Load, and most Anchor values are reset there to None.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panelPivotGrid = new DoubleBufferPanel();
            this.PivotFrontTopMiddle = new System.Windows.Forms.RadioButton();
            this.PivotFrontBottomMiddle = new System.Windows.Forms.RadioButton();
            this.PivotFrontBottomLeft = new System.Windows.Forms.RadioButton();
            this.PivotFrontMiddleLeft = new System.Windows.Forms.RadioButton();
            this.PivotFrontTopLeft = new System.Windows.Forms.RadioButton();
            this.PivotLeftBottomMiddle = new System.Windows.Forms.RadioButton();
            this.PivotCenterBottom = new System.Windows.Forms.RadioButton();
            this.PivotFrontTopRight = new System.Windows.Forms.RadioButton();
            this.PivotFrontMiddleRight = new System.Windows.Forms.RadioButton();
            this.PivotFrontBottomRight = new System.Windows.Forms.RadioButton();
            this.PivotLeftTopMiddle = new System.Windows.Forms.RadioButton();
            this.PivotCenterTop = new System.Windows.Forms.RadioButton();
            this.PivotCenterLeft = new System.Windows.Forms.RadioButton();
            this.PivotLeftMiddleBack = new System.Windows.Forms.RadioButton();
            this.PivotRightBottomMiddle = new System.Windows.Forms.RadioButton();
            this.PivotRightTopMiddle = new System.Windows.Forms.RadioButton();
            this.PivotCenterRight = new System.Windows.Forms.RadioButton();
            this.PivotRightBottomBack = new System.Windows.Forms.RadioButton();
            this.PivotRightMiddleBack = new System.Windows.Forms.RadioButton();
            this.PivotRightTopBack = new System.Windows.Forms.RadioButton();
            this.PivotBackTopMiddle = new System.Windows.Forms.RadioButton();
            this.PivotLeftTopBack = new System.Windows.Forms.RadioButton();
            this.PivotCenterFront = new System.Windows.Forms.RadioButton();
            this.PivotLeftBottomBack = new System.Windows.Forms.RadioButton();
            this.PivotBackBottomMiddle = new System.Windows.Forms.RadioButton();
            this.PivotCenter = new System.Windows.Forms.RadioButton();
            this.PivotCenterBack = new System.Windows.Forms.RadioButton();
            this.panelPivotGrid.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.Add("sphere_1.png", ResourceImages.sphere_1);
            this.imageList1.Images.Add("sphere_2.png", ResourceImages.sphere_2);
            this.imageList1.Images.Add("sphere_3.png", ResourceImages.sphere_3);
            this.imageList1.Images.Add("sphere_4.png", ResourceImages.sphere_4);
            this.imageList1.Images.Add("sphere_5.png", ResourceImages.sphere_5);
            this.imageList1.Images.Add("sphere_6.png", ResourceImages.sphere_6);
            this.imageList1.Images.Add("sphere_7.png", ResourceImages.sphere_7);
            this.imageList1.Images.Add("sphere_8.png", ResourceImages.sphere_8);
            this.imageList1.Images.Add("sphere_9.png", ResourceImages.sphere_9);
            this.imageList1.Images.Add("sphere_10.png", ResourceImages.sphere_10);
            this.imageList1.Images.Add("sphere_11.png", ResourceImages.sphere_11);
            this.imageList1.Images.Add("sphere_12.png", ResourceImages.sphere_12);
            this.imageList1.Images.Add("sphere_13.png", ResourceImages.sphere_13);
            this.imageList1.Images.Add("sphere_14.png", ResourceImages.sphere_14);
            this.imageList1.Images.Add("sphere_15.png", ResourceImages.sphere_15);
            this.imageList1.Images.Add("sphere_16.png", ResourceImages.sphere_16);
            this.imageList1.Images.Add("sphere_17.png", ResourceImages.sphere_17);
            this.imageList1.Images.Add("sphere_18.png", ResourceImages.sphere_18);
            this.imageList1.Images.Add("sphere_19.png", ResourceImages.sphere_19);
            this.imageList1.Images.Add("sphere_20.png", ResourceImages.sphere_20);
            this.imageList1.Images.Add("sphere_21.png", ResourceImages.sphere_21);
            this.imageList1.Images.Add("sphere_22.png", ResourceImages.sphere_22);
            this.imageList1.Images.Add("sphere_23.png", ResourceImages.sphere_23);
            this.imageList1.Images.Add("sphere_24.png", ResourceImages.sphere_24);
            this.imageList1.Images.Add("sphere_25.png", ResourceImages.sphere_25);
            this.imageList1.Images.Add("sphere_26.png", ResourceImages.sphere_26);
            this.imageList1.Images.Add("sphere_27.png", ResourceImages.sphere_27);
            // 
            // panelPivotGrid
            // 
            this.panelPivotGrid.AutoSize = true;
            this.panelPivotGrid.BackColor = System.Drawing.Color.FromArgb(65, 65, 65);
            this.panelPivotGrid.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.panelPivotGrid.Controls.Add(this.PivotFrontTopMiddle);
            this.panelPivotGrid.Controls.Add(this.PivotFrontBottomMiddle);
            this.panelPivotGrid.Controls.Add(this.PivotFrontBottomLeft);
            this.panelPivotGrid.Controls.Add(this.PivotFrontMiddleLeft);
            this.panelPivotGrid.Controls.Add(this.PivotFrontTopLeft);
            this.panelPivotGrid.Controls.Add(this.PivotLeftBottomMiddle);
            this.panelPivotGrid.Controls.Add(this.PivotCenterBottom);
            this.panelPivotGrid.Controls.Add(this.PivotFrontTopRight);
            this.panelPivotGrid.Controls.Add(this.PivotFrontMiddleRight);
            this.panelPivotGrid.Controls.Add(this.PivotFrontBottomRight);
            this.panelPivotGrid.Controls.Add(this.PivotLeftTopMiddle);
            this.panelPivotGrid.Controls.Add(this.PivotCenterTop);
            this.panelPivotGrid.Controls.Add(this.PivotCenterLeft);
            this.panelPivotGrid.Controls.Add(this.PivotLeftMiddleBack);
            this.panelPivotGrid.Controls.Add(this.PivotRightBottomMiddle);
            this.panelPivotGrid.Controls.Add(this.PivotRightTopMiddle);
            this.panelPivotGrid.Controls.Add(this.PivotCenterRight);
            this.panelPivotGrid.Controls.Add(this.PivotRightBottomBack);
            this.panelPivotGrid.Controls.Add(this.PivotRightMiddleBack);
            this.panelPivotGrid.Controls.Add(this.PivotRightTopBack);
            this.panelPivotGrid.Controls.Add(this.PivotBackTopMiddle);
            this.panelPivotGrid.Controls.Add(this.PivotLeftTopBack);
            this.panelPivotGrid.Controls.Add(this.PivotCenterFront);
            this.panelPivotGrid.Controls.Add(this.PivotLeftBottomBack);
            this.panelPivotGrid.Controls.Add(this.PivotBackBottomMiddle);
            this.panelPivotGrid.Controls.Add(this.PivotCenter);
            this.panelPivotGrid.Controls.Add(this.PivotCenterBack);
            this.panelPivotGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelPivotGrid.Location = new System.Drawing.Point(0, 0);
            this.panelPivotGrid.Margin = new System.Windows.Forms.Padding(0);
            this.panelPivotGrid.Name = "panelPivotGrid";
            this.panelPivotGrid.Size = new System.Drawing.Size(256, 256);
            this.panelPivotGrid.TabIndex = 4;
            // 
            // PivotFrontTopMiddle
            // 
            this.PivotFrontTopMiddle.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotFrontTopMiddle.BackColor = System.Drawing.Color.Transparent;
            this.PivotFrontTopMiddle.FlatAppearance.BorderSize = 0;
            this.PivotFrontTopMiddle.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontTopMiddle.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontTopMiddle.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontTopMiddle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotFrontTopMiddle.ImageKey = "sphere_2.png";
            this.PivotFrontTopMiddle.ImageList = this.imageList1;
            this.PivotFrontTopMiddle.Location = new System.Drawing.Point(87, 63);
            this.PivotFrontTopMiddle.Name = "PivotFrontTopMiddle";
            this.PivotFrontTopMiddle.Size = new System.Drawing.Size(27, 27);
            this.PivotFrontTopMiddle.TabIndex = 19;
            this.PivotFrontTopMiddle.TabStop = true;
            this.PivotFrontTopMiddle.UseCompatibleTextRendering = true;
            this.PivotFrontTopMiddle.UseVisualStyleBackColor = false;
            // 
            // PivotFrontBottomMiddle
            // 
            this.PivotFrontBottomMiddle.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotFrontBottomMiddle.BackColor = System.Drawing.Color.Transparent;
            this.PivotFrontBottomMiddle.FlatAppearance.BorderSize = 0;
            this.PivotFrontBottomMiddle.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontBottomMiddle.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontBottomMiddle.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontBottomMiddle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotFrontBottomMiddle.ImageKey = "sphere_19.png";
            this.PivotFrontBottomMiddle.ImageList = this.imageList1;
            this.PivotFrontBottomMiddle.Location = new System.Drawing.Point(87, 209);
            this.PivotFrontBottomMiddle.Name = "PivotFrontBottomMiddle";
            this.PivotFrontBottomMiddle.Size = new System.Drawing.Size(27, 27);
            this.PivotFrontBottomMiddle.TabIndex = 19;
            this.PivotFrontBottomMiddle.TabStop = true;
            this.PivotFrontBottomMiddle.UseCompatibleTextRendering = true;
            this.PivotFrontBottomMiddle.UseVisualStyleBackColor = false;
            // 
            // PivotFrontBottomLeft
            // 
            this.PivotFrontBottomLeft.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotFrontBottomLeft.BackColor = System.Drawing.Color.Transparent;
            this.PivotFrontBottomLeft.FlatAppearance.BorderSize = 0;
            this.PivotFrontBottomLeft.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontBottomLeft.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontBottomLeft.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontBottomLeft.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotFrontBottomLeft.ImageKey = "sphere_18.png";
            this.PivotFrontBottomLeft.ImageList = this.imageList1;
            this.PivotFrontBottomLeft.Location = new System.Drawing.Point(17, 200);
            this.PivotFrontBottomLeft.Name = "PivotFrontBottomLeft";
            this.PivotFrontBottomLeft.Size = new System.Drawing.Size(27, 27);
            this.PivotFrontBottomLeft.TabIndex = 19;
            this.PivotFrontBottomLeft.TabStop = true;
            this.PivotFrontBottomLeft.UseCompatibleTextRendering = true;
            this.PivotFrontBottomLeft.UseVisualStyleBackColor = false;
            // 
            // PivotFrontMiddleLeft
            // 
            this.PivotFrontMiddleLeft.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotFrontMiddleLeft.BackColor = System.Drawing.Color.Transparent;
            this.PivotFrontMiddleLeft.FlatAppearance.BorderSize = 0;
            this.PivotFrontMiddleLeft.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontMiddleLeft.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontMiddleLeft.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontMiddleLeft.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotFrontMiddleLeft.ImageKey = "sphere_17.png";
            this.PivotFrontMiddleLeft.ImageList = this.imageList1;
            this.PivotFrontMiddleLeft.Location = new System.Drawing.Point(17, 127);
            this.PivotFrontMiddleLeft.Name = "PivotFrontMiddleLeft";
            this.PivotFrontMiddleLeft.Size = new System.Drawing.Size(27, 27);
            this.PivotFrontMiddleLeft.TabIndex = 19;
            this.PivotFrontMiddleLeft.TabStop = true;
            this.PivotFrontMiddleLeft.UseCompatibleTextRendering = true;
            this.PivotFrontMiddleLeft.UseVisualStyleBackColor = false;
            // 
            // PivotFrontTopLeft
            // 
            this.PivotFrontTopLeft.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotFrontTopLeft.BackColor = System.Drawing.Color.Transparent;
            this.PivotFrontTopLeft.FlatAppearance.BorderSize = 0;
            this.PivotFrontTopLeft.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontTopLeft.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontTopLeft.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontTopLeft.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotFrontTopLeft.ImageKey = "sphere_16.png";
            this.PivotFrontTopLeft.ImageList = this.imageList1;
            this.PivotFrontTopLeft.Location = new System.Drawing.Point(17, 56);
            this.PivotFrontTopLeft.Name = "PivotFrontTopLeft";
            this.PivotFrontTopLeft.Size = new System.Drawing.Size(27, 27);
            this.PivotFrontTopLeft.TabIndex = 19;
            this.PivotFrontTopLeft.TabStop = true;
            this.PivotFrontTopLeft.UseCompatibleTextRendering = true;
            this.PivotFrontTopLeft.UseVisualStyleBackColor = false;
            // 
            // PivotLeftBottomMiddle
            // 
            this.PivotLeftBottomMiddle.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotLeftBottomMiddle.BackColor = System.Drawing.Color.Transparent;
            this.PivotLeftBottomMiddle.FlatAppearance.BorderSize = 0;
            this.PivotLeftBottomMiddle.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotLeftBottomMiddle.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotLeftBottomMiddle.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotLeftBottomMiddle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotLeftBottomMiddle.ImageKey = "sphere_13.png";
            this.PivotLeftBottomMiddle.ImageList = this.imageList1;
            this.PivotLeftBottomMiddle.Location = new System.Drawing.Point(43, 178);
            this.PivotLeftBottomMiddle.Name = "PivotLeftBottomMiddle";
            this.PivotLeftBottomMiddle.Size = new System.Drawing.Size(27, 27);
            this.PivotLeftBottomMiddle.TabIndex = 19;
            this.PivotLeftBottomMiddle.TabStop = true;
            this.PivotLeftBottomMiddle.UseCompatibleTextRendering = true;
            this.PivotLeftBottomMiddle.UseVisualStyleBackColor = false;
            // 
            // PivotCenterBottom
            // 
            this.PivotCenterBottom.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotCenterBottom.BackColor = System.Drawing.Color.Transparent;
            this.PivotCenterBottom.FlatAppearance.BorderSize = 0;
            this.PivotCenterBottom.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotCenterBottom.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotCenterBottom.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotCenterBottom.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotCenterBottom.ImageKey = "sphere_11.png";
            this.PivotCenterBottom.ImageList = this.imageList1;
            this.PivotCenterBottom.Location = new System.Drawing.Point(114, 183);
            this.PivotCenterBottom.Name = "PivotCenterBottom";
            this.PivotCenterBottom.Size = new System.Drawing.Size(27, 27);
            this.PivotCenterBottom.TabIndex = 19;
            this.PivotCenterBottom.TabStop = true;
            this.PivotCenterBottom.UseCompatibleTextRendering = true;
            this.PivotCenterBottom.UseVisualStyleBackColor = false;
            // 
            // PivotFrontTopRight
            // 
            this.PivotFrontTopRight.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotFrontTopRight.BackColor = System.Drawing.Color.Transparent;
            this.PivotFrontTopRight.FlatAppearance.BorderSize = 0;
            this.PivotFrontTopRight.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontTopRight.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontTopRight.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontTopRight.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotFrontTopRight.ImageKey = "sphere_25.png";
            this.PivotFrontTopRight.ImageList = this.imageList1;
            this.PivotFrontTopRight.Location = new System.Drawing.Point(155, 75);
            this.PivotFrontTopRight.Name = "PivotFrontTopRight";
            this.PivotFrontTopRight.Size = new System.Drawing.Size(27, 27);
            this.PivotFrontTopRight.TabIndex = 19;
            this.PivotFrontTopRight.TabStop = true;
            this.PivotFrontTopRight.UseCompatibleTextRendering = true;
            this.PivotFrontTopRight.UseVisualStyleBackColor = false;
            // 
            // PivotFrontMiddleRight
            // 
            this.PivotFrontMiddleRight.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotFrontMiddleRight.BackColor = System.Drawing.Color.Transparent;
            this.PivotFrontMiddleRight.FlatAppearance.BorderSize = 0;
            this.PivotFrontMiddleRight.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontMiddleRight.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontMiddleRight.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontMiddleRight.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotFrontMiddleRight.ImageKey = "sphere_3.png";
            this.PivotFrontMiddleRight.ImageList = this.imageList1;
            this.PivotFrontMiddleRight.Location = new System.Drawing.Point(158, 142);
            this.PivotFrontMiddleRight.Name = "PivotFrontMiddleRight";
            this.PivotFrontMiddleRight.Size = new System.Drawing.Size(27, 27);
            this.PivotFrontMiddleRight.TabIndex = 19;
            this.PivotFrontMiddleRight.TabStop = true;
            this.PivotFrontMiddleRight.UseCompatibleTextRendering = true;
            this.PivotFrontMiddleRight.UseVisualStyleBackColor = false;
            // 
            // PivotFrontBottomRight
            // 
            this.PivotFrontBottomRight.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotFrontBottomRight.BackColor = System.Drawing.Color.Transparent;
            this.PivotFrontBottomRight.FlatAppearance.BorderSize = 0;
            this.PivotFrontBottomRight.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontBottomRight.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontBottomRight.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotFrontBottomRight.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotFrontBottomRight.ImageKey = "sphere_20.png";
            this.PivotFrontBottomRight.ImageList = this.imageList1;
            this.PivotFrontBottomRight.Location = new System.Drawing.Point(158, 214);
            this.PivotFrontBottomRight.Name = "PivotFrontBottomRight";
            this.PivotFrontBottomRight.Size = new System.Drawing.Size(27, 27);
            this.PivotFrontBottomRight.TabIndex = 18;
            this.PivotFrontBottomRight.TabStop = true;
            this.PivotFrontBottomRight.UseCompatibleTextRendering = true;
            this.PivotFrontBottomRight.UseVisualStyleBackColor = false;
            // 
            // PivotLeftTopMiddle
            // 
            this.PivotLeftTopMiddle.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotLeftTopMiddle.BackColor = System.Drawing.Color.Transparent;
            this.PivotLeftTopMiddle.FlatAppearance.BorderSize = 0;
            this.PivotLeftTopMiddle.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotLeftTopMiddle.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotLeftTopMiddle.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotLeftTopMiddle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotLeftTopMiddle.ImageKey = "sphere_15.png";
            this.PivotLeftTopMiddle.ImageList = this.imageList1;
            this.PivotLeftTopMiddle.Location = new System.Drawing.Point(43, 35);
            this.PivotLeftTopMiddle.Name = "PivotLeftTopMiddle";
            this.PivotLeftTopMiddle.Size = new System.Drawing.Size(27, 27);
            this.PivotLeftTopMiddle.TabIndex = 17;
            this.PivotLeftTopMiddle.TabStop = true;
            this.PivotLeftTopMiddle.UseCompatibleTextRendering = true;
            this.PivotLeftTopMiddle.UseVisualStyleBackColor = false;
            // 
            // PivotCenterTop
            // 
            this.PivotCenterTop.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotCenterTop.BackColor = System.Drawing.Color.Transparent;
            this.PivotCenterTop.FlatAppearance.BorderSize = 0;
            this.PivotCenterTop.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotCenterTop.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotCenterTop.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotCenterTop.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotCenterTop.ImageKey = "sphere_1.png";
            this.PivotCenterTop.ImageList = this.imageList1;
            this.PivotCenterTop.Location = new System.Drawing.Point(114, 43);
            this.PivotCenterTop.Name = "PivotCenterTop";
            this.PivotCenterTop.Size = new System.Drawing.Size(27, 27);
            this.PivotCenterTop.TabIndex = 16;
            this.PivotCenterTop.TabStop = true;
            this.PivotCenterTop.UseCompatibleTextRendering = true;
            this.PivotCenterTop.UseVisualStyleBackColor = false;
            // 
            // PivotCenterLeft
            // 
            this.PivotCenterLeft.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotCenterLeft.BackColor = System.Drawing.Color.Transparent;
            this.PivotCenterLeft.FlatAppearance.BorderSize = 0;
            this.PivotCenterLeft.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotCenterLeft.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotCenterLeft.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotCenterLeft.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotCenterLeft.ImageKey = "sphere_14.png";
            this.PivotCenterLeft.ImageList = this.imageList1;
            this.PivotCenterLeft.Location = new System.Drawing.Point(45, 107);
            this.PivotCenterLeft.Name = "PivotCenterLeft";
            this.PivotCenterLeft.Size = new System.Drawing.Size(27, 27);
            this.PivotCenterLeft.TabIndex = 15;
            this.PivotCenterLeft.TabStop = true;
            this.PivotCenterLeft.UseCompatibleTextRendering = true;
            this.PivotCenterLeft.UseVisualStyleBackColor = false;
            // 
            // PivotLeftMiddleBack
            // 
            this.PivotLeftMiddleBack.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotLeftMiddleBack.BackColor = System.Drawing.Color.Transparent;
            this.PivotLeftMiddleBack.FlatAppearance.BorderSize = 0;
            this.PivotLeftMiddleBack.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotLeftMiddleBack.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotLeftMiddleBack.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotLeftMiddleBack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotLeftMiddleBack.ImageKey = "sphere_5.png";
            this.PivotLeftMiddleBack.ImageList = this.imageList1;
            this.PivotLeftMiddleBack.Location = new System.Drawing.Point(67, 85);
            this.PivotLeftMiddleBack.Name = "PivotLeftMiddleBack";
            this.PivotLeftMiddleBack.Size = new System.Drawing.Size(27, 27);
            this.PivotLeftMiddleBack.TabIndex = 14;
            this.PivotLeftMiddleBack.TabStop = true;
            this.PivotLeftMiddleBack.UseCompatibleTextRendering = true;
            this.PivotLeftMiddleBack.UseVisualStyleBackColor = false;
            // 
            // PivotRightBottomMiddle
            // 
            this.PivotRightBottomMiddle.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotRightBottomMiddle.BackColor = System.Drawing.Color.Transparent;
            this.PivotRightBottomMiddle.FlatAppearance.BorderSize = 0;
            this.PivotRightBottomMiddle.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotRightBottomMiddle.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotRightBottomMiddle.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotRightBottomMiddle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotRightBottomMiddle.ImageKey = "sphere_21.png";
            this.PivotRightBottomMiddle.ImageList = this.imageList1;
            this.PivotRightBottomMiddle.Location = new System.Drawing.Point(184, 193);
            this.PivotRightBottomMiddle.Name = "PivotRightBottomMiddle";
            this.PivotRightBottomMiddle.Size = new System.Drawing.Size(27, 27);
            this.PivotRightBottomMiddle.TabIndex = 13;
            this.PivotRightBottomMiddle.TabStop = true;
            this.PivotRightBottomBack.Tag = "Bottom-Right-Middle";
            this.PivotRightBottomMiddle.UseCompatibleTextRendering = true;
            this.PivotRightBottomMiddle.UseVisualStyleBackColor = false;
            // 
            // PivotRightTopMiddle
            // 
            this.PivotRightTopMiddle.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotRightTopMiddle.BackColor = System.Drawing.Color.Transparent;
            this.PivotRightTopMiddle.FlatAppearance.BorderSize = 0;
            this.PivotRightTopMiddle.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotRightTopMiddle.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotRightTopMiddle.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotRightTopMiddle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotRightTopMiddle.ImageKey = "sphere_26.png";
            this.PivotRightTopMiddle.ImageList = this.imageList1;
            this.PivotRightTopMiddle.Location = new System.Drawing.Point(184, 50);
            this.PivotRightTopMiddle.Name = "PivotRightTopMiddle";
            this.PivotRightTopMiddle.Size = new System.Drawing.Size(27, 27);
            this.PivotRightTopMiddle.TabIndex = 12;
            this.PivotRightTopMiddle.TabStop = true;
            this.PivotRightBottomBack.Tag = "Top-Right-Middle";
            this.PivotRightTopMiddle.UseCompatibleTextRendering = true;
            this.PivotRightTopMiddle.UseVisualStyleBackColor = false;
            // 
            // PivotCenterRight
            // 
            this.PivotCenterRight.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotCenterRight.BackColor = System.Drawing.Color.Transparent;
            this.PivotCenterRight.FlatAppearance.BorderSize = 0;
            this.PivotCenterRight.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotCenterRight.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotCenterRight.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotCenterRight.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotCenterRight.ImageKey = "sphere_22.png";
            this.PivotCenterRight.ImageList = this.imageList1;
            this.PivotCenterRight.Location = new System.Drawing.Point(184, 120);
            this.PivotCenterRight.Name = "PivotCenterRight";
            this.PivotCenterRight.Size = new System.Drawing.Size(27, 27);
            this.PivotCenterRight.TabIndex = 11;
            this.PivotCenterRight.TabStop = true;
            this.PivotRightBottomBack.Tag = "Center-Right";
            this.PivotCenterRight.UseCompatibleTextRendering = true;
            this.PivotCenterRight.UseVisualStyleBackColor = false;
            // 
            // PivotRightBottomBack
            // 
            this.PivotRightBottomBack.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotRightBottomBack.BackColor = System.Drawing.Color.Transparent;
            this.PivotRightBottomBack.FlatAppearance.BorderSize = 0;
            this.PivotRightBottomBack.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotRightBottomBack.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotRightBottomBack.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotRightBottomBack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotRightBottomBack.ImageKey = "sphere_23.png";
            this.PivotRightBottomBack.ImageList = this.imageList1;
            this.PivotRightBottomBack.Location = new System.Drawing.Point(208, 171);
            this.PivotRightBottomBack.Name = "PivotRightBottomBack";
            this.PivotRightBottomBack.Size = new System.Drawing.Size(27, 27);
            this.PivotRightBottomBack.TabIndex = 10;
            this.PivotRightBottomBack.TabStop = true;
            this.PivotRightBottomBack.Tag = "Bottom-Right-Back";
            this.PivotRightBottomBack.UseCompatibleTextRendering = true;
            this.PivotRightBottomBack.UseVisualStyleBackColor = false;
            // 
            // PivotRightMiddleBack
            // 
            this.PivotRightMiddleBack.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.PivotRightMiddleBack.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotRightMiddleBack.BackColor = System.Drawing.Color.Transparent;
            this.PivotRightMiddleBack.FlatAppearance.BorderSize = 0;
            this.PivotRightMiddleBack.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotRightMiddleBack.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotRightMiddleBack.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotRightMiddleBack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotRightMiddleBack.ImageKey = "sphere_24.png";
            this.PivotRightMiddleBack.ImageList = this.imageList1;
            this.PivotRightMiddleBack.Location = new System.Drawing.Point(208, 102);
            this.PivotRightMiddleBack.Name = "PivotRightMiddleBack";
            this.PivotRightMiddleBack.Size = new System.Drawing.Size(27, 27);
            this.PivotRightMiddleBack.TabIndex = 9;
            this.PivotRightMiddleBack.TabStop = true;
            this.PivotRightMiddleBack.UseCompatibleTextRendering = true;
            this.PivotRightMiddleBack.UseVisualStyleBackColor = false;
            // 
            // PivotRightTopBack
            // 
            this.PivotRightTopBack.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotRightTopBack.BackColor = System.Drawing.Color.Transparent;
            this.PivotRightTopBack.FlatAppearance.BorderSize = 0;
            this.PivotRightTopBack.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotRightTopBack.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotRightTopBack.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotRightTopBack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotRightTopBack.ImageKey = "sphere_27.png";
            this.PivotRightTopBack.ImageList = this.imageList1;
            this.PivotRightTopBack.Location = new System.Drawing.Point(208, 28);
            this.PivotRightTopBack.Name = "PivotRightTopBack";
            this.PivotRightTopBack.Size = new System.Drawing.Size(27, 27);
            this.PivotRightTopBack.TabIndex = 8;
            this.PivotRightTopBack.TabStop = true;
            this.PivotRightTopBack.UseCompatibleTextRendering = true;
            this.PivotRightTopBack.UseVisualStyleBackColor = false;
            // 
            // PivotBackTopMiddle
            // 
            this.PivotBackTopMiddle.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotBackTopMiddle.BackColor = System.Drawing.Color.Transparent;
            this.PivotBackTopMiddle.FlatAppearance.BorderSize = 0;
            this.PivotBackTopMiddle.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotBackTopMiddle.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotBackTopMiddle.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotBackTopMiddle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotBackTopMiddle.ImageKey = "sphere_7.png";
            this.PivotBackTopMiddle.ImageList = this.imageList1;
            this.PivotBackTopMiddle.Location = new System.Drawing.Point(139, 23);
            this.PivotBackTopMiddle.Name = "PivotBackTopMiddle";
            this.PivotBackTopMiddle.Size = new System.Drawing.Size(27, 27);
            this.PivotBackTopMiddle.TabIndex = 7;
            this.PivotBackTopMiddle.TabStop = true;
            this.PivotBackTopMiddle.UseCompatibleTextRendering = true;
            this.PivotBackTopMiddle.UseVisualStyleBackColor = false;
            // 
            // PivotLeftTopBack
            // 
            this.PivotLeftTopBack.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotLeftTopBack.BackColor = System.Drawing.Color.Transparent;
            this.PivotLeftTopBack.FlatAppearance.BorderSize = 0;
            this.PivotLeftTopBack.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotLeftTopBack.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotLeftTopBack.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotLeftTopBack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotLeftTopBack.ImageKey = "sphere_6.png";
            this.PivotLeftTopBack.ImageList = this.imageList1;
            this.PivotLeftTopBack.Location = new System.Drawing.Point(67, 16);
            this.PivotLeftTopBack.Name = "PivotLeftTopBack";
            this.PivotLeftTopBack.Size = new System.Drawing.Size(27, 27);
            this.PivotLeftTopBack.TabIndex = 6;
            this.PivotLeftTopBack.TabStop = true;
            this.PivotLeftTopBack.UseCompatibleTextRendering = true;
            this.PivotLeftTopBack.UseVisualStyleBackColor = false;
            // 
            // PivotCenterFront
            // 
            this.PivotCenterFront.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotCenterFront.BackColor = System.Drawing.Color.Transparent;
            this.PivotCenterFront.FlatAppearance.BorderSize = 0;
            this.PivotCenterFront.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotCenterFront.ImageKey = "sphere_4.png";
            this.PivotCenterFront.ImageList = this.imageList1;
            this.PivotCenterFront.Location = new System.Drawing.Point(87, 135);
            this.PivotCenterFront.Name = "PivotCenterFront";
            this.PivotCenterFront.Size = new System.Drawing.Size(27, 27);
            this.PivotCenterFront.TabIndex = 1;
            this.PivotCenterFront.TabStop = true;
            this.PivotCenterFront.UseVisualStyleBackColor = false;
            // 
            // PivotLeftBottomBack
            // 
            this.PivotLeftBottomBack.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotLeftBottomBack.BackColor = System.Drawing.Color.Transparent;
            this.PivotLeftBottomBack.FlatAppearance.BorderSize = 0;
            this.PivotLeftBottomBack.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotLeftBottomBack.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotLeftBottomBack.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotLeftBottomBack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotLeftBottomBack.ImageKey = "sphere_12.png";
            this.PivotLeftBottomBack.ImageList = this.imageList1;
            this.PivotLeftBottomBack.Location = new System.Drawing.Point(67, 157);
            this.PivotLeftBottomBack.Name = "PivotLeftBottomBack";
            this.PivotLeftBottomBack.Size = new System.Drawing.Size(27, 27);
            this.PivotLeftBottomBack.TabIndex = 5;
            this.PivotLeftBottomBack.TabStop = true;
            this.PivotLeftBottomBack.UseCompatibleTextRendering = true;
            this.PivotLeftBottomBack.UseVisualStyleBackColor = false;
            // 
            // PivotBackBottomMiddle
            // 
            this.PivotBackBottomMiddle.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotBackBottomMiddle.BackColor = System.Drawing.Color.Transparent;
            this.PivotBackBottomMiddle.FlatAppearance.BorderSize = 0;
            this.PivotBackBottomMiddle.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotBackBottomMiddle.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotBackBottomMiddle.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotBackBottomMiddle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotBackBottomMiddle.ImageKey = "sphere_10.png";
            this.PivotBackBottomMiddle.ImageList = this.imageList1;
            this.PivotBackBottomMiddle.Location = new System.Drawing.Point(139, 164);
            this.PivotBackBottomMiddle.Name = "PivotBackBottomMiddle";
            this.PivotBackBottomMiddle.Size = new System.Drawing.Size(27, 27);
            this.PivotBackBottomMiddle.TabIndex = 4;
            this.PivotBackBottomMiddle.TabStop = true;
            this.PivotBackBottomMiddle.UseCompatibleTextRendering = true;
            this.PivotBackBottomMiddle.UseVisualStyleBackColor = false;
            // 
            // PivotCenter
            // 
            this.PivotCenter.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotCenter.BackColor = System.Drawing.Color.Transparent;
            this.PivotCenter.FlatAppearance.BorderSize = 0;
            this.PivotCenter.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.PivotCenter.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.PivotCenter.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.PivotCenter.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotCenter.ImageKey = "sphere_9.png";
            this.PivotCenter.ImageList = this.imageList1;
            this.PivotCenter.Location = new System.Drawing.Point(113, 113);
            this.PivotCenter.Name = "PivotCenter";
            this.PivotCenter.Size = new System.Drawing.Size(27, 27);
            this.PivotCenter.TabIndex = 3;
            this.PivotCenter.TabStop = true;
            this.PivotCenter.UseCompatibleTextRendering = true;
            this.PivotCenter.UseVisualStyleBackColor = false;
            // 
            // PivotCenterBack
            // 
            this.PivotCenterBack.Appearance = System.Windows.Forms.Appearance.Button;
            this.PivotCenterBack.BackColor = System.Drawing.Color.Transparent;
            this.PivotCenterBack.FlatAppearance.BorderSize = 0;
            this.PivotCenterBack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PivotCenterBack.ImageKey = "sphere_8.png";
            this.PivotCenterBack.ImageList = this.imageList1;
            this.PivotCenterBack.Location = new System.Drawing.Point(140, 94);
            this.PivotCenterBack.Name = "PivotCenterBack";
            this.PivotCenterBack.Size = new System.Drawing.Size(27, 27);
            this.PivotCenterBack.TabIndex = 2;
            this.PivotCenterBack.TabStop = true;
            this.PivotCenterBack.UseCompatibleTextRendering = true;
            this.PivotCenterBack.UseVisualStyleBackColor = false;
            // 
            // PivotPlace
            // 
            this.BackColor = System.Drawing.Color.FromArgb(65, 65, 65);
            this.Controls.Add(this.panelPivotGrid);
            this.Name = "PivotPlace";
            this.Size = new System.Drawing.Size(256, 256);
            this.panelPivotGrid.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Owns imageList1 and toolTip1, which Dispose releases through it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RadioButton PivotCenterFront;
        /// <summary>
        /// Fills the control, zooms its background image, and holds every pivot button.
        /// ActivatePivot and PivotPlace_Load look only at its direct Controls.
        /// </summary>
        private DoubleBufferPanel panelPivotGrid;
        /// <summary>
        /// Holds the diagram images, looked up by the key stored in each button's Tag and by
        /// "pivot_empty".
        /// </summary>
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.RadioButton PivotCenter;
        private System.Windows.Forms.RadioButton PivotCenterBack;
        private System.Windows.Forms.RadioButton PivotLeftBottomBack;
        private System.Windows.Forms.RadioButton PivotBackBottomMiddle;
        private System.Windows.Forms.RadioButton PivotRightMiddleBack;
        private System.Windows.Forms.RadioButton PivotRightTopBack;
        private System.Windows.Forms.RadioButton PivotBackTopMiddle;
        private System.Windows.Forms.RadioButton PivotLeftTopBack;
        private System.Windows.Forms.RadioButton PivotFrontTopRight;
        private System.Windows.Forms.RadioButton PivotFrontMiddleRight;
        private System.Windows.Forms.RadioButton PivotFrontBottomRight;
        private System.Windows.Forms.RadioButton PivotLeftTopMiddle;
        private System.Windows.Forms.RadioButton PivotCenterTop;
        private System.Windows.Forms.RadioButton PivotCenterLeft;
        private System.Windows.Forms.RadioButton PivotLeftMiddleBack;
        private System.Windows.Forms.RadioButton PivotRightBottomMiddle;
        private System.Windows.Forms.RadioButton PivotRightTopMiddle;
        private System.Windows.Forms.RadioButton PivotCenterRight;
        private System.Windows.Forms.RadioButton PivotRightBottomBack;
        private System.Windows.Forms.RadioButton PivotFrontMiddleLeft;
        private System.Windows.Forms.RadioButton PivotFrontTopLeft;
        private System.Windows.Forms.RadioButton PivotLeftBottomMiddle;
        private System.Windows.Forms.RadioButton PivotCenterBottom;
        private System.Windows.Forms.RadioButton PivotFrontTopMiddle;
        private System.Windows.Forms.RadioButton PivotFrontBottomMiddle;
        private System.Windows.Forms.RadioButton PivotFrontBottomLeft;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
