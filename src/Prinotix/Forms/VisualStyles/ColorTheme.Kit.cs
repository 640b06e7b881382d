using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Prinotix.Drawing;

namespace Prinotix.Forms.VisualStyles
{
    /// <summary>
    /// The members of the theme that apply its colours to controls and tool strips, and its change event.
    /// </summary>
    public static partial class ColorTheme
    {
        /// <summary>
        /// Raised by OnThemeChanged after the theme was switched, so open windows can recolour.
        /// </summary>
        public static event EventHandler ThemeChanged;

        /// <summary>
        /// The same event as ThemeChanged, under the name some panels use.
        /// </summary>
        public static event EventHandler ColorChanged
        {
            add => ThemeChanged += value;
            remove => ThemeChanged -= value;
        }

        public static void OnThemeChanged(object sender, EventArgs e)
        {
            ThemeChanged?.Invoke(sender, e);
        }

        public static Color GetOffsetColor(Color color, int offset) => color.GetOffsetColor(offset);

        public static Color Mix(Color color, Color other, float amount) => color.Mix(other, amount);

        /// <summary>
        /// The colour the control is painted with.
        /// </summary>
        public static Color GetBackColor(Control control) => control.BackColor;

        /// <summary>
        /// Gives the control and all its children the theme's colours: input controls the text box
        /// colour, buttons the button colour, tool strips the theme renderer. With useTranslucent the
        /// drop-down menus are drawn slightly see-through.
        /// </summary>
        public static void SetColor(Control control, bool useTranslucent = true)
        {
            if (control == null)
                return;

            switch (control)
            {
                case ToolStrip toolStrip:
                    UpdateToolStripColor(toolStrip, useTranslucent);
                    return;
                case TextBoxBase _:
                case ListControl _:
                case UpDownBase _:
                case ListView _:
                case TreeView _:
                    control.BackColor = GetTextBoxColor(BackColor);
                    break;
                case DataGridView grid:
                    grid.BackgroundColor = GetTextBoxColor(BackColor);
                    grid.DefaultCellStyle.BackColor = GetTextBoxColor(BackColor);
                    grid.DefaultCellStyle.ForeColor = ForeColor;
                    grid.GridColor = GetGridLineColor(BackColor);
                    break;
                case ButtonBase button when !(button is CheckBox check && check.Appearance == Appearance.Normal)
                                            && !(button is RadioButton radio && radio.Appearance == Appearance.Normal):
                    button.UseVisualStyleBackColor = false;
                    button.BackColor = GetButtonColor(BackColor);
                    break;
                default:
                    control.BackColor = BackColor;
                    break;
            }
            control.ForeColor = ForeColor;

            if (control.ContextMenuStrip != null)
                UpdateToolStripColor(control.ContextMenuStrip, useTranslucent);

            foreach (Control child in control.Controls)
                SetColor(child, useTranslucent);
        }

        /// <summary>
        /// Gives the control and its children the back colour, input controls excepted.
        /// </summary>
        public static void SetBackColor(Control control, Color backColor)
        {
            if (control == null)
                return;
            control.BackColor = backColor;
            foreach (Control child in control.Controls)
            {
                if (child is TextBoxBase || child is ListControl || child is UpDownBase || child is ListView
                    || child is TreeView || child is DataGridView)
                    continue;
                SetBackColor(child, backColor);
            }
        }

        /// <summary>
        /// Gives the control and all its children the fore colour.
        /// </summary>
        public static void SetForeColor(Control control, Color foreColor)
        {
            if (control == null)
                return;
            control.ForeColor = foreColor;
            foreach (Control child in control.Controls)
                SetForeColor(child, foreColor);
        }

        /// <summary>
        /// Themes a menu or tool strip and the drop-downs of all its items.
        /// </summary>
        public static void UpdateContextMenuColor(this ToolStrip menu)
        {
            UpdateToolStripColor(menu, false);
        }

        private static void UpdateToolStripColor(ToolStrip toolStrip, bool useTranslucent)
        {
            if (toolStrip == null)
                return;
            toolStrip.Renderer = GetToolStripRenderer();
            toolStrip.BackColor = BackColor;
            toolStrip.ForeColor = ForeColor;
            if (toolStrip is ToolStripDropDown dropDown && useTranslucent)
                dropDown.Opacity = 0.96;

            foreach (ToolStripItem item in toolStrip.Items)
            {
                item.ForeColor = ForeColor;
                if (item is ToolStripDropDownItem dropDownItem && dropDownItem.HasDropDownItems)
                    UpdateToolStripColor(dropDownItem.DropDown, useTranslucent);
            }
        }

        /// <summary>
        /// A renderer that draws tool strips and menus in the current theme's colours.
        /// </summary>
        public static ToolStripRenderer GetToolStripRenderer()
        {
            return new ToolStripProfessionalRenderer(new ThemeColorTable()) { RoundedEdges = false };
        }

        /// <summary>
        /// Returns a copy of the image with its colours inverted (alpha kept) when invert is set;
        /// otherwise the image itself.
        /// </summary>
        public static Image InvertBitmap(this Image image, bool invert)
        {
            if (image == null || !invert)
                return image;

            var bitmap = new Bitmap(image.Width, image.Height);
            var matrix = new ColorMatrix(new[]
            {
                new float[] { -1, 0, 0, 0, 0 },
                new float[] { 0, -1, 0, 0, 0 },
                new float[] { 0, 0, -1, 0, 0 },
                new float[] { 0, 0, 0, 1, 0 },
                new float[] { 1, 1, 1, 0, 1 }
            });
            using (var attributes = new ImageAttributes())
            using (var graphics = Graphics.FromImage(bitmap))
            {
                attributes.SetColorMatrix(matrix);
                graphics.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
            }
            return bitmap;
        }

        /// <summary>
        /// The professional renderer's colours taken from the theme.
        /// </summary>
        private sealed class ThemeColorTable : ProfessionalColorTable
        {
            private static Color Back => BackColor;
            private static Color Menu => GetTextBoxColor(BackColor).GetOffsetColor(-10);
            private static Color Selected => UseDarkTheme ? BackColor.Mix(HighlightBack, 0.6f) : HighlightBack.Mix(Color.White, 0.6f);
            private static Color Border => GetBorderColor(BackColor);

            public ThemeColorTable() { UseSystemColors = false; }

            public override Color ToolStripGradientBegin => Back;
            public override Color ToolStripGradientMiddle => Back;
            public override Color ToolStripGradientEnd => Back;
            public override Color ToolStripBorder => Back;
            public override Color ToolStripDropDownBackground => Menu;
            public override Color ToolStripContentPanelGradientBegin => Back;
            public override Color ToolStripContentPanelGradientEnd => Back;
            public override Color MenuStripGradientBegin => Back;
            public override Color MenuStripGradientEnd => Back;
            public override Color StatusStripGradientBegin => Back;
            public override Color StatusStripGradientEnd => Back;
            public override Color MenuBorder => Border;
            public override Color MenuItemBorder => Selected;
            public override Color MenuItemSelected => Selected;
            public override Color MenuItemSelectedGradientBegin => Selected;
            public override Color MenuItemSelectedGradientEnd => Selected;
            public override Color MenuItemPressedGradientBegin => Menu;
            public override Color MenuItemPressedGradientMiddle => Menu;
            public override Color MenuItemPressedGradientEnd => Menu;
            public override Color ImageMarginGradientBegin => Menu;
            public override Color ImageMarginGradientMiddle => Menu;
            public override Color ImageMarginGradientEnd => Menu;
            public override Color ButtonSelectedBorder => Selected;
            public override Color ButtonSelectedHighlight => Selected;
            public override Color ButtonSelectedGradientBegin => Selected;
            public override Color ButtonSelectedGradientMiddle => Selected;
            public override Color ButtonSelectedGradientEnd => Selected;
            public override Color ButtonPressedGradientBegin => GetButtonCheckedColor(Back);
            public override Color ButtonPressedGradientMiddle => GetButtonCheckedColor(Back);
            public override Color ButtonPressedGradientEnd => GetButtonCheckedColor(Back);
            public override Color ButtonCheckedGradientBegin => GetButtonCheckedColor(Back);
            public override Color ButtonCheckedGradientMiddle => GetButtonCheckedColor(Back);
            public override Color ButtonCheckedGradientEnd => GetButtonCheckedColor(Back);
            public override Color CheckBackground => Selected;
            public override Color CheckSelectedBackground => Selected;
            public override Color CheckPressedBackground => Selected;
            public override Color SeparatorDark => Border;
            public override Color SeparatorLight => Back;
            public override Color GripDark => Border;
            public override Color GripLight => Back;
        }
    }
}
