/*
 * Supplies the installer's colour theme and several themed Windows Forms controls. The static
 * ColorTheme class holds the dark/light switch and derives text-box, button, border, grid, link
 * and disabled colours from a base colour. It also measures screen DPI once, caches it, and picks
 * a checkbox image size from it. The control classes use those colours in their own painting or
 * change standard behaviour: a custom-drawn group box and progress bar, a form that forces font
 * scaling, and text boxes that skip assigning unchanged text. The rich text box also adds an edit
 * context menu.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Prinotix.Drawing;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.Install.Properties;

namespace Prinotix.Manager.Install.Controls
{
    using Prinotix.Manager.Install.Properties;
    #region ColorTheme

    /// <summary>
    /// static class to define application color theme
    /// </summary>
    public static class ColorTheme
    {
        /// <summary>
        /// Screen DPI buckets. Unknown is 0, the default, and it marks that no measurement has been
        /// cached yet.
        /// </summary>
        private enum Dpi
        {
            [Description("20")] Unknown,
            [Description("20")] Small = 96,
            [Description("24")] Medium = 120,
            [Description("30")] Large = 140,
        }

        /// <summary>
        /// Signed offsets passed to Colors.GetOffsetColor. The text box offset is also reused below
        /// as the Medium-DPI checkbox size.
        /// </summary>
        const int TEXTBOX_BACK_COLOR_OFFSET = 20;
        const int BUTTON_BACK_COLOR_OFFSET = -10;

        /// <summary>
        /// Cached result of GetCurrentDpi. It starts as Unknown, so the first call always measures.
        /// </summary>
        private static Dpi dpiCurrent;

        /// <summary>
        /// Unchecked version of checkbox
        /// </summary>
        public static Image CheckBox;

        /// <summary>
        /// Checked version of checkbox
        /// </summary>
        public static Image CheckBoxCheck;

        /// <summary>
        /// Highlighted version of checked checkbox
        /// </summary>
        public static Image CheckBoxCheckHightlight;

        /// <summary>
        /// Returns the cached bucket unless update is true or nothing is cached yet. Otherwise it
        /// reads DpiX from a Graphics over a throwaway 1×1 bitmap and stores the result.
        /// </summary>
        private static Dpi GetCurrentDpi(bool update = false)
        {
            if (!update && dpiCurrent != Dpi.Unknown)
                return dpiCurrent;

            using (var btm = new Bitmap(1, 1))
            using (var graph = Graphics.FromImage(btm))
            {
                // Thresholds: up to 96 maps to Small, 97 to 120 to Medium, and above 120 to Large.
                // For example, a DpiX of 144 yields Large.
                if (graph.DpiX > 96)
                {
                    if (graph.DpiX > 120)
                    {
                        dpiCurrent = Dpi.Large;
                    }
                    else
                    {
                        dpiCurrent = Dpi.Medium;
                    }
                }
                else
                {
                    dpiCurrent = Dpi.Small;
                }
            }

            return dpiCurrent;
        }

        /// <summary>
        /// Returns size of checkbox according to dpi. Replaces actual ColorTheme.CheckBox valiable with resized version.
        /// </summary>
        /// <returns>The chekbox size</returns>
        public static Size GetCheckBoxSize()
        {
            // Maps the DPI bucket to a pixel size. Small and Unknown keep 16, Medium gives 20 from
            // the constant, and Large gives 24. A DpiX of 144 therefore returns a 24×24 size.
            var currentDpi = GetCurrentDpi();
            var size = 16;

            switch (currentDpi)
            {
                case Dpi.Medium:
                    size = TEXTBOX_BACK_COLOR_OFFSET;
                    break;
                case Dpi.Large:
                    size = 24;
                    break;
                case Dpi.Unknown:
                case Dpi.Small:
                    break;
                default:
                    // Reached only by a Dpi value outside the declared members.
                    throw new ArgumentOutOfRangeException();
            }

            // The three images are built only while CheckBox is null. Later calls still return a
            // size, but they keep whatever images the first call produced.
            if (CheckBox == null)
            {
                CheckBox = ResizeImage(Resources.checkbox, size, size);
                CheckBoxCheck = ResizeImage(Resources.check_mark, size, size);
                CheckBoxCheckHightlight = ResizeImage(Resources.check_mark_hightlight, size, size);
            }

            return new Size(size, size);
        }

        /// <summary>
        /// Switches every colour getter below between the dark and system palettes. Setting it,
        /// even to its current value, also marks the theme as initialized.
        /// </summary>
        public static bool UseDarkTheme
        {
            get
            {
                return _useDarkTheme;
            }

            set
            {
                IsInit = true; // once we change the themes, the application is initialized
                _useDarkTheme = value;
            }
        }

        /// <summary>
        /// Only becomes true through the UseDarkTheme setter and never returns to false.
        /// </summary>
        public static bool IsInit
        {
            get; private set;
        }

        /// <summary>
        /// Dark theme is the default until UseDarkTheme is assigned.
        /// </summary>
        static bool _useDarkTheme = true;

        public static readonly Color HighlightBack = Color.FromArgb(63, 103, 171);
        public static readonly Color HighlightFore = Color.White;

        #region Component offset colors

        /// <summary>
        /// Text box background is the base colour shifted by +20 through Colors.GetOffsetColor.
        /// </summary>
        public static Color GetTextBoxColor(Color backColor)
        {
            return Colors.GetOffsetColor(backColor, TEXTBOX_BACK_COLOR_OFFSET);
        }

        public static Color GetLinkColor()
        {
            return UseDarkTheme ? Color.FromArgb(0, 196, 255) : Color.FromArgb(0, 161, 255);
        }

        /// <summary>
        /// Button background uses the -10 offset, the opposite sign to the text box offset.
        /// </summary>
        public static Color GetButtonColor(Color backColor)
        {
            return Colors.GetOffsetColor(backColor, BUTTON_BACK_COLOR_OFFSET);
        }

        public static Color GetBorderColor(Color backColor)
        {
            return Colors.GetOffsetColor(BackColor, 40);
        }

        public static Color GetGridLineColor(Color backColor)
        {
            return Colors.GetOffsetColor(backColor, 10);
        }

        /// <summary>
        /// Blends the base colour with white on the dark theme and black on the light theme, using
        /// weight 0.15 in Colors.Mix.
        /// </summary>
        public static Color GetButtonMouseOverColor(Color backColor)
        {
            Color coverColor = UseDarkTheme ? Color.White : Color.Black;
            return Colors.Mix(backColor, coverColor, 0.15f);
        }

        public static Color GetButtonCheckedColor(Color backColor)
        {
            return Colors.GetOffsetColor(backColor, 40);
        }

        /// <summary>
        /// Blends the foreground with the background at weight 0.6. GroupBox uses this for both its
        /// border and its caption when disabled.
        /// </summary>
        public static Color GetDisabledColor(Color foreColor, Color backColor)
        {
            return Colors.Mix(foreColor, backColor, 0.6f);
        }

        // colors
        public static Color BackColor
        {
            // Dark theme returns ThemeColors.DarkColor; light theme falls back to the system
            // control colour.
            get
            {
                if (UseDarkTheme)
                {
                    return ThemeColors.DarkColor;
                }

                return SystemColors.Control;
            }
        }

        /// <summary>
        /// Dark theme uses a fixed light grey; light theme uses the system control text colour.
        /// </summary>
        public static Color ForeColor
        {
            get
            {
                if (UseDarkTheme)
                {
                    return Color.FromArgb(230, 230, 230);
                }

                return SystemColors.ControlText;
            }
        }

        #endregion Component offset colors

        /// <summary>
        /// Returns a new Bitmap that the caller owns. The source image is not disposed here.
        /// </summary>
        private static Image ResizeImage(Image image, int width, int height)
        {
            var destRect = new Rectangle(0, 0, width, height);
            var destImage = new Bitmap(width, height);
            // Copies the source DPI metadata so the resized bitmap keeps the same nominal
            // resolution.
            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (var graphics = Graphics.FromImage(destImage))
            {
                // SourceCopy writes source pixels, alpha included, straight over the empty target
                // instead of blending them. The remaining settings select high-quality bicubic
                // scaling.
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                // Draws the whole source, measured in pixels, into the width × height rectangle,
                // so the image is stretched to fill it without keeping its aspect ratio.
                graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
            }

            return destImage;
        }
    }
    #endregion ColorTheme

    #region Component classes

    #region GroupBox

    /// <summary>
    /// Lame group box control.
    /// </summary>
    public sealed class GroupBox : System.Windows.Forms.GroupBox
    {
        /// <summary>
        /// Color.Empty by default, which makes OnPaint derive the border from the theme.
        /// </summary>
        private Color _borderColor;
        public  GroupBox()
        {
            if (DesignMode)
            {
                return;
            }

            // Outside design mode, user painting with double buffering hands all drawing to
            // OnPaint and avoids a separate background-erase pass.
            SetStyle(
                ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer,
                true);
        }

        /// <summary>
        /// Hidden from the designer's property editing and serialization, so it can only be set in
        /// code.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color BorderColor
        {
            get
            {
                return _borderColor;
            }

            set
            {
                // Skips Invalidate when the value is unchanged, so assigning the same colour never
                // triggers a repaint.
                if (Equals(_borderColor, value))
                {
                    return;
                }

                _borderColor = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            string text = string.IsNullOrWhiteSpace(Text) ? "H" : Text; // use H to get standard bounds for group box

            SizeF size = e.Graphics.MeasureString(text, Font);

            // The border rectangle is pushed down by half the caption height so its top edge runs
            // through the middle of the text. For example, a caption 14 px high moves Y down by 7
            // and shrinks Height by 7.
            Rectangle rect = ClientRectangle;
            Rectangle textRect = rect;
            rect.Y += (int)size.Height / 2;
            rect.Height -= (int)size.Height / 2;

            Color borderColor;
            // An explicit BorderColor wins. Otherwise the theme border colour is derived from the
            // control's BackColor.
            if (BorderColor == Color.Empty)
            {
                borderColor = ColorTheme.GetBorderColor(BackColor);
            }
            else
            {
                borderColor = BorderColor;
            }

            if (!Enabled)
                borderColor = ColorTheme.GetDisabledColor(borderColor, BackColor);

            // A transparent background is left unpainted so the parent shows through.
            if (BackColor != Color.Transparent)
                e.Graphics.Clear(BackColor); // clear background first

            ControlPaint.DrawBorder(e.Graphics, rect, borderColor, ButtonBorderStyle.Solid);

            // With no caption, only the border is drawn. The "H" measurement above still sets the
            // border offset.
            if (string.IsNullOrWhiteSpace(Text))
            {
                return;
            }

            // The caption box starts 4 px in from the left. It is never wider than the client
            // area, so a long caption is clipped rather than overflowing.
            textRect.X += 4;
            textRect.Width = Math.Min((int)size.Width + 6, ClientRectangle.Width); // +6 to extend text beyond dash
            textRect.Height = (int)size.Height;

            Color foreColor = ForeColor;
            if (!Enabled)
            {
                foreColor = ColorTheme.GetDisabledColor(ForeColor, BackColor);
            }

            // Filling the caption box with the back colour erases the border line behind the text,
            // which produces the gap in the top edge.
            if (BackColor != Color.Transparent)
            {
                using (var brush = new SolidBrush(BackColor))
                {
                    e.Graphics.FillRectangle(brush, textRect);
                }
            }

            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            using (var format = new StringFormat())
            {
                format.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Hide; // turn off special & characters
                using (var brush = new SolidBrush(foreColor))
                {
                    e.Graphics.DrawString(Text, Font, brush, textRect, format);

                }
            }
        }
    }
    #endregion GroupBox

    #region ProgressBar

    /// <summary>
    /// ProgressBar control wrapper
    /// </summary>
    public class ProgressBar : System.Windows.Forms.ProgressBar
    {
        /// <summary>
        /// User paint means the native progress visuals are replaced by the two rectangles drawn in
        /// OnPaint.
        /// </summary>
        public  ProgressBar()
        {
            SetStyle(ControlStyles.UserPaint, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Nothing is drawn in the designer.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime || DesignMode)
                return;

            var rectangle = e.ClipRectangle;
            // Bar width is the clip width scaled by Value/Maximum, minus 4. For example, a 200 px
            // width with Value 50 and Maximum 100 gives 96.
            rectangle.Width = (int)(rectangle.Width * (Value / (double)Maximum)) - 4;
            using (var brush = new SolidBrush(BackColor))
            {
                e.Graphics.FillRectangle(brush, 1, 1, rectangle.Width, rectangle.Height);
            }

            // The inner ForeColor bar is offset by 1 px and made 4 px shorter, so a BackColor edge
            // stays visible around it.
            rectangle.Height -= 4;
            using (var brush = new SolidBrush(ForeColor))
            {
                e.Graphics.FillRectangle(brush, 2, 2, rectangle.Width, rectangle.Height);
            }
        }
    }
    #endregion ProgressBar

    #region WrapperForm

    public class WrapperForm : Form
    {
        /// <summary>
        /// Guards the one-time scaling setup against repeated handle creation.
        /// </summary>
        bool _fontApplied;

        #region Overrides

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            if (_fontApplied)
            {
                return;
            }

            // Forces font-based auto scaling the first time a handle is created.
            if (AutoScaleMode != AutoScaleMode.Font)
            {
                AutoScaleMode = AutoScaleMode.Font;
            }

            _fontApplied = true;
        }

        #endregion Overrides

        /// <summary>
        /// Shows the form modally, with the raw window handle wrapped in WindowWrapper as the
        /// owner.
        /// </summary>
        public virtual DialogResult ShowModal(int handle)
        {
            return ShowDialog(new WindowWrapper(handle));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }
    }
    #endregion WrapperForm

    #region WrapperTextBox

    public class WrapperTextBox : TextBox
    {
        /// <summary>
        /// Assigning text equal to the current value returns early and never reaches the base
        /// setter.
        /// </summary>
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                if (Text == value)
                {
                    return;
                }

                base.Text = value;
            }
        }
    }
    #endregion WrapperTextBox

    #region WrapperRichTextBox

    public sealed class WrapperRichTextBox : RichTextBox
    {
        /// <summary>
        /// Builds the context menu, then starts from empty RTF content and an empty selection.
        /// </summary>
        public  WrapperRichTextBox()
        {
            AddContextMenu();
            Rtf = string.Empty;
            SelectedRtf = string.Empty;
        }

        public event EventHandler<EventArgs> AcceptedNative;
        public event EventHandler<EventArgs> CanceledNative;

        /// <summary>
        /// Hides the inherited property. Assigning an unchanged value is skipped, and any exception
        /// from the base setter is swallowed, leaving the old value in place.
        /// </summary>
        public new RichTextBoxScrollBars ScrollBars
        {
            get
            {
                return base.ScrollBars;
            }
            set
            {
                if (base.ScrollBars == value)
                {
                    return;
                }

                try
                {
                    base.ScrollBars = value;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Same early-out as WrapperTextBox: equal text never reaches the base setter.
        /// </summary>
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                if (Text == value)
                {
                    return;
                }

                base.Text = value;
            }
        }

        /// <summary>
        /// Each item calls the box's own edit methods. The shortcut keys set here are shown on the
        /// items, and enabled states are recomputed each time the menu opens.
        /// </summary>
        private void AddContextMenu()
        {
            var menu = new ContextMenuStrip { ShowImageMargin = false };

            var tsmiUndo = new ToolStripMenuItem("Undo");
            tsmiUndo.Click += delegate { if (CanUndo) Undo(); };
            tsmiUndo.ShortcutKeys = Keys.Z | Keys.Control;
            menu.Items.Add(tsmiUndo);

            var tsmiRedo = new ToolStripMenuItem("Redo");
            tsmiRedo.Click += delegate { if (CanRedo) Redo(); };
            tsmiRedo.ShortcutKeys = Keys.Y | Keys.Control;
            menu.Items.Add(tsmiRedo);

            menu.Items.Add(new ToolStripSeparator());

            var tsmiCut = new ToolStripMenuItem("Cut");
            tsmiCut.Click += delegate { Cut(); };
            tsmiCut.ShortcutKeys = Keys.X | Keys.Control;
            menu.Items.Add(tsmiCut);

            var tsmiCopy = new ToolStripMenuItem("Copy");
            tsmiCopy.Click += delegate { Copy(); };
            tsmiCopy.ShortcutKeys = Keys.C | Keys.Control;
            menu.Items.Add(tsmiCopy);

            var tsmiPaste = new ToolStripMenuItem("Paste");
            // Pastes in the plain-text format only.
            tsmiPaste.Click += delegate { Paste(DataFormats.GetFormat(DataFormats.Text)); };
            tsmiPaste.ShortcutKeys = Keys.V | Keys.Control;
            menu.Items.Add(tsmiPaste);

            var tsmiDelete = new ToolStripMenuItem("Delete");
            // Deleting replaces the selection with an empty string.
            tsmiDelete.Click += delegate { SelectedText = ""; };
            menu.Items.Add(tsmiDelete);

            menu.Items.Add(new ToolStripSeparator());

            var tsmiSelectAll = new ToolStripMenuItem("Select All");
            // Selects from offset 0 for the full text length, then gives the box focus.
            tsmiSelectAll.Click += delegate { SelectionStart = 0; SelectionLength = Text.Length; Focus(); };
            tsmiSelectAll.ShortcutKeys = Keys.A | Keys.Control;
            menu.Items.Add(tsmiSelectAll);

            ContextMenuStrip = menu;

            // Edit actions are disabled on a read-only box, while Copy depends only on there being
            // a selection. Select All is offered only when some text is not yet selected.
            menu.Opened += delegate {
                tsmiUndo.Enabled = CanUndo && !ReadOnly;
                tsmiRedo.Enabled = CanRedo && !ReadOnly;
                tsmiCut.Enabled = SelectionLength != 0 && !ReadOnly;
                tsmiCopy.Enabled = SelectionLength != 0;
                tsmiPaste.Enabled = Clipboard.ContainsText() && !ReadOnly;
                tsmiDelete.Enabled = SelectionLength != 0 && !ReadOnly;
                tsmiSelectAll.Enabled = TextLength > 0 && SelectionLength < TextLength;
            };
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);

            // Visibility follows Enabled, so disabling the box also hides it.
            Visible = Enabled;
        }
    }
    #endregion WrapperRichTextBox

    #region ToolStripTextBox

    /// <summary>
    /// Subclass with no added behaviour; the constructor only calls the base constructor.
    /// </summary>
    public class ToolStripTextBox : System.Windows.Forms.ToolStripTextBox
    {
        public ToolStripTextBox() : base()
        {
        }
    }
    #endregion ToolStripTextBox

    #endregion Component classes
}
