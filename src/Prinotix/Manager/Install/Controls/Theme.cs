/*
 * Supplies the checkbox images and derived colors used by the installer's custom controls. The
 * screen DPI is measured once from a 1x1 bitmap's Graphics and cached in dpiCurrent.
 * GetCheckBoxSize maps that DPI to a square pixel size and, on its first call, scales three
 * resource images into the public image fields, so those fields stay null until it has run. The
 * color helpers either blend two colors channel by channel or derive an opaque gray from the red
 * channel of a base color.
 */
using System;
using System.Drawing;
using Prinotix.Manager.Install.Properties;

namespace Prinotix.Manager.Install.Controls
{
    using Prinotix.Manager.Install.Properties;
    static class Theme
    {

        public static System.Drawing.Image CheckBox;
        public static System.Drawing.Image CheckBoxCheck;
        public static System.Drawing.Image CheckBoxCheckHightlight;

        /// <summary>
        /// Cached DPI bucket; Unknown means it has not been measured yet.
        /// </summary>
        private static Dpi dpiCurrent = Dpi.Unknown;

        private enum Dpi
        {
            [System.ComponentModel.Description("20")] Unknown = 0,
            [System.ComponentModel.Description("20")] Small = 96,
            [System.ComponentModel.Description("24")] Medium = 120,
            [System.ComponentModel.Description("30")] Large = 140
        }

        /// <summary>
        /// Passing update as true forces a new measurement. DpiX of 96 or less gives Small, 97 to
        /// 120 gives Medium, and anything above 120 gives Large, so 144 maps to Large.
        /// </summary>
        static Dpi GetCurrentDpi(bool update = false)
        {
            if (update == false && dpiCurrent != Dpi.Unknown)
            {
                return dpiCurrent;
            }

            using (var image = new Bitmap(1, 1))
            {
                using (var graphics = Graphics.FromImage(image))
                {
                    if (graphics.DpiX > (int)Dpi.Small)
                    {
                        if (graphics.DpiX > (int) Dpi.Medium)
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
            }

            return dpiCurrent;
        }

        public static Size GetCheckBoxSize()
        {
            var dpi = GetCurrentDpi();

            // Default edge for Unknown and Small; Medium uses 20 and Large uses 24.
            var size = 16;

            switch (dpi)
            {
                case Dpi.Unknown:
                case Dpi.Small:
                    break;
                case Dpi.Medium:
                    size = 20;
                    break;
                case Dpi.Large:
                    size = 24;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The images are built only while CheckBox is null, so the size from the first call is
            // kept and later calls just return the size.
            if (CheckBox == null)
            {
                CheckBox 
                    = new Bitmap(Resources.checkbox, size, size);

                CheckBoxCheck 
                    = new Bitmap(Resources.check_mark, size, size);

                CheckBoxCheckHightlight 
                    = new Bitmap(Resources.check_mark_hightlight, size, size);
            }

            return new Size(size, size);
        }

        public static System.Drawing.Color CheckBoxMouseOverColor
        {
            get { return System.Drawing.Color.DodgerBlue; }
        }

        public static System.Drawing.Color GetDisabledColor(System.Drawing.Color foreColor, System.Drawing.Color backColor)
        {
            return Mix(foreColor, backColor, 0.4f);
        }

        public static Color GetButtonMouseOverColor(Color backColor)
        {
            return GetOffsetColor(backColor, 20);
        }

        public static Color GetButtonCheckedColor(Color backColor)
        {
            return GetOffsetColor(backColor, 40);
        }

        public static Color GetBorderColor(Color backColor)
        {
            return GetOffsetColor(backColor, -100);
        }

        /// <summary>
        /// percent is the weight given to `to`. Each channel is cast to int, so fractions are
        /// truncated: with percent 0.4, R 200 blended toward R 50 gives 200*0.6 + 50*0.4 = 140.
        /// </summary>
        static System.Drawing.Color Mix(System.Drawing.Color from, System.Drawing.Color to, float percent)
        {
            var p1 = 1.0f - percent;

            return System.Drawing.Color.FromArgb(
                        alpha: (int)((float)from.A * p1 + (float)to.A * percent),
                        red: (int)((float)from.R * p1 + (float)to.R * percent),
                        green: (int)((float)from.G * p1 + (float)to.G * percent),
                        blue: (int)((float)from.B * p1 + (float)to.B * percent)
                    );
        }

        /// <summary>
        /// Only baseColor.R is read, and the result is an opaque gray. For example, R 230 with
        /// offset 40 gives 270, which is out of range, so 230-40 = 190 is used.
        /// </summary>
        public static Color GetOffsetColor(Color baseColor, int offset)
        {
            if (offset == 0)
            {
                return baseColor;
            }
            var color = baseColor.R + offset;
            if (color > 255 ||
                color < 0)
            {
                color = baseColor.R - offset;
            }

            // This applies only when both directions overflow, e.g. R 128 with offset 200 gives
            // 328 and -72. It then returns Black, because R is not below 128.
            if (color > 255 ||
                color < 0)
            {
                return baseColor.R < 128 ? System.Drawing.Color.White : System.Drawing.Color.Black;
            }

            return System.Drawing.Color.FromArgb(color, color, color);
        }
    }
}
