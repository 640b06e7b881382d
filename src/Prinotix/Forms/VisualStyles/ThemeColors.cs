using System.Drawing;

namespace Prinotix.Forms.VisualStyles
{
    /// <summary>
    /// The named colours of the theme. Each follows ColorTheme.UseDarkTheme: the dark value while it is
    /// set, a light one otherwise.
    /// </summary>
    public static class ThemeColors
    {
        private static Color Pick(Color dark, Color light) => ColorTheme.UseDarkTheme ? dark : light;

        /// <summary>Form and dialog background.</summary>
        public static Color DarkColor => Pick(Color.FromArgb(43, 43, 43), SystemColors.Control);

        /// <summary>Background of the tree panels.</summary>
        public static Color DarkColorPanel => Pick(Color.FromArgb(37, 37, 38), Color.FromArgb(245, 245, 245));

        /// <summary>Background of the tab strips.</summary>
        public static Color DarkColorTab => Pick(Color.FromArgb(30, 30, 30), Color.FromArgb(225, 225, 225));

        public static Color InspectorPanelColor => Pick(Color.FromArgb(50, 50, 52), Color.FromArgb(235, 235, 235));

        public static Color SettingsPanelColor => Pick(Color.FromArgb(56, 56, 58), Color.FromArgb(230, 230, 230));

        public static Color SplitterColor => Pick(Color.FromArgb(62, 62, 64), Color.FromArgb(205, 205, 205));

        public static Color GroupBorderColor => Pick(Color.FromArgb(80, 80, 82), Color.FromArgb(190, 190, 190));

        public static Color ScrollHelperColor => Pick(Color.FromArgb(90, 90, 92), Color.FromArgb(170, 170, 170));

        /// <summary>The highlight colour of selected and active elements.</summary>
        public static Color AccentColor => Pick(Color.FromArgb(0, 151, 251), Color.FromArgb(0, 120, 215));

        /// <summary>Hover fill of check boxes; also the theme's link and emphasis colour.</summary>
        public static Color CheckBoxMouseOverColor => Pick(Color.FromArgb(0, 151, 251), Color.FromArgb(0, 120, 215));

        public static Color CheckboxFillColor => Pick(Color.FromArgb(70, 70, 72), Color.White);

        public static Color CheckboxBorderColor => Pick(Color.FromArgb(120, 120, 122), Color.FromArgb(110, 110, 110));

        public static Color CheckboxCheckedColor => Pick(Color.FromArgb(0, 151, 251), Color.FromArgb(0, 120, 215));
    }
}
