/*
 * Supplies theme colors and the check box glyph bitmaps used by the renderers. Most colors are
 * derived from a caller's base color through fixed offsets or blends. UseDarkTheme switches the
 * defaults and hover blends between dark colors and system colors. The DPI is measured once and
 * cached, and GetCheckBoxSize uses it to pick a 16, 20 or 24 pixel glyph, loading the three
 * bitmaps on its first call.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using Prinotix.Drawing;
using Prinotix.Resources;

namespace Prinotix.Forms.VisualStyles
{
    public static partial class ColorTheme
    {
        /// <summary>
        /// These are the offsets passed to GetOffsetColor: text boxes move by 20 and buttons by -10
        /// from the base color.
        /// </summary>
        private const int TEXTBOX_BACK_COLOR_OFFSET = 20;
        private const int BUTTON_BACK_COLOR_OFFSET = -10;
        public static readonly Color HighlightBack = Color.FromArgb(63, 103, 171);
        public static readonly Color HighlightFore = Color.White;

        /// <summary>
        /// The dark theme is on until something sets UseDarkTheme.
        /// </summary>
        private static bool _useDarkTheme = true;

        /// <summary>
        /// Starts as Unknown, which GetCurrentDpi treats as not yet measured.
        /// </summary>
        private static Dpi dpiCurrent;
        /// <summary>
        /// Loaded by GetCheckBoxSize while CheckBox is null; the renderer reads these fields
        /// directly.
        /// </summary>
        public static Image CheckBox;
        public static Image CheckBoxCheck;
        public static Image CheckBoxCheckHightlight;

        private enum Dpi
        {
            [Description("20")]
            Unknown = 0,
            [Description("20")]
            Small = 96,
            [Description("24")]
            Medium = 120,
            [Description("30")]
            Large = 140,
        }

        /// <summary>
        /// Detects current DPI to adjust checkbox style
        /// </summary>
        static Dpi GetCurrentDpi(bool update = false)
        {
            // Returns the cached value unless an update is requested or nothing has been measured
            // yet.
            if (!update && dpiCurrent != Dpi.Unknown)
            {
                return dpiCurrent;
            }

            using Bitmap graphicsTest = new(1, 1);
            using Graphics graphics = Graphics.FromImage(graphicsTest);
            // Classifies by the horizontal DPI of a throwaway 1 by 1 bitmap's graphics. Up to 96
            // is Small, up to 120 is Medium, and anything above is Large, so 144 gives Large.
            if (graphics.DpiX <= 96.0f)
            {
                dpiCurrent = Dpi.Small;
            }
            else if (graphics.DpiX <= 120.0f)
            {
                dpiCurrent = Dpi.Medium;
            }
            else
            {
                dpiCurrent = Dpi.Large;
            }

            return dpiCurrent;
        }

        public static Size GetCheckBoxSize()
        {
            Dpi size = GetCurrentDpi();
            int value = 16;
            switch (size)
            {
                case Dpi.Unknown:
                case Dpi.Small:
                    value = 16;
                    break;

                case Dpi.Medium:
                    value = 20;
                    break;

                case Dpi.Large:
                    value = 24;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
            // The bitmaps are resized only while CheckBox is null, so they keep the size from the
            // first call even if a later call returns a different size.
            if (CheckBox == null)
            {
                CheckBox = ResizeImage(ImageResources.checkbox, value, value);
                CheckBoxCheck = ResizeImage(ImageResources.check_mark, value, value);
                CheckBoxCheckHightlight = ResizeImage(ImageResources.check_mark_hightlight, value, value);
            }

            return new Size(value, value);
        }

        static bool _Init;

        /// <summary>
        /// Automatically gets set to true if this is set
        /// </summary>
        public static bool UseDarkTheme
        {
            get => _useDarkTheme;
            set
            {
                // Any assignment marks the theme as initialized, even one that sets the current
                // value.
                _Init = true;
                _useDarkTheme = value;
            }
        }

        public static bool IsInit => _Init;

        public static Color GetTextBoxColor(Color backColor)
        {
            return backColor.GetOffsetColor(TEXTBOX_BACK_COLOR_OFFSET);
        }

        public static Color GetComboBoxColor(Color backColor)
        {
            return backColor.GetOffsetColor(10);
        }

        /// <summary>
        /// Returns a color that goes good with the overall color scheme
        /// </summary>
        public static Color GetLinkColor()
        {
            return UseDarkTheme ? Color.FromArgb(0, 196, 255) : Color.FromArgb(0, 161, 255);
        }

        public static Color GetButtonColor(Color backColor)
        {
            return backColor.GetOffsetColor(BUTTON_BACK_COLOR_OFFSET);
        }

        public static Color GetBorderColor(Color backColor)
        {
            return backColor.GetOffsetColor(40);
        }

        public static Color GetGridLineColor(Color backColor)
        {
            return backColor.GetOffsetColor(10);
        }

        public static Color GetButtonMouseOverColor(Color backColor)
        {
            Color forecolor = UseDarkTheme ? Color.White : Color.Black;
            // Hover blends the base color toward white in the dark theme and toward black
            // otherwise, with a factor of 0.15.
            return backColor.Mix(forecolor, 0.15f);
        }

        public static Color GetButtonCheckedColor(Color backColor)
        {
            return backColor.GetOffsetColor(40);
        }

        public static Color GetDisabledColor(Color foreColor, Color backColor)
        {
            // Used for disabled text, outlines and borders: the fore color blended toward the back
            // color with a factor of 0.6.
            return foreColor.Mix(backColor, 0.6f);
        }

        public static Color BackColor
        {
            get
            {
                if (UseDarkTheme)
                {
                    return ThemeColors.DarkColor;
                }
                return SystemColors.Control;
            }
        }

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

        /// <summary>
        /// Returns a new bitmap owned by the caller, drawn from the whole source image at the given
        /// width and height.
        /// </summary>
        private static Image ResizeImage(Image image, int width, int height)
        {
            Rectangle destRect = new(0, 0, width, height);
            Bitmap bitmap = new(width, height);
            // Copying the source resolution keeps the same DPI tag on the result.
            // libgdiplus (Mono) leaves new bitmaps at 0 dpi, which SetResolution rejects.
            if (image.HorizontalResolution > 0 && image.VerticalResolution > 0)
                bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using Graphics graphics = Graphics.FromImage(bitmap);
            // SourceCopy writes source pixels, alpha included, instead of blending them over the
            // empty bitmap.
            graphics.CompositingMode = CompositingMode.SourceCopy;
            graphics.CompositingQuality = CompositingQuality.HighQuality;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

            graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
            return bitmap;
        }
    }
}
