using System;
using System.Drawing;

namespace Prinotix.Drawing
{
    /// <summary>
    /// The colour of a black-body light source of a given temperature in kelvin (1000 K to
    /// 40000 K; 6500 K is close to white), from the usual curve fit of the Planckian locus in sRGB.
    /// </summary>
    public static class ColorTemperature
    {
        public static Color ToRgb(int kelvin)
        {
            var t = Math.Max(1000, Math.Min(40000, kelvin)) / 100.0;
            double red, green, blue;
            if (t <= 66)
            {
                red = 255;
                green = 99.4708025861 * Math.Log(t) - 161.1195681661;
                blue = t <= 19 ? 0 : 138.5177312231 * Math.Log(t - 10) - 305.0447927307;
            }
            else
            {
                red = 329.698727446 * Math.Pow(t - 60, -0.1332047592);
                green = 288.1221695283 * Math.Pow(t - 60, -0.0755148492);
                blue = 255;
            }
            return Color.FromArgb(Clamp(red), Clamp(green), Clamp(blue));
        }

        private static int Clamp(double value)
        {
            return (int)Math.Max(0, Math.Min(255, Math.Round(value)));
        }
    }
}
