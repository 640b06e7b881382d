/*
 * Paints check boxes, radio buttons and push-style buttons onto a control's paint graphics, using
 * theme colors instead of the system visual style. CheckBoxButtonPaint and RadioButtonPaint pass
 * button-appearance controls to ButtonPaint; otherwise they draw their own glyph, fill, outline
 * and text. ButtonPaint draws its layers in a fixed order: background, text, image, border,
 * pressed edge and focus frame. All image placement goes through CalcImageRenderBounds, and
 * disabled images are drawn through a per-thread grayscale ImageAttributes built by
 * GetDisabledImageAttr. The check box path reads the glyph bitmaps that ColorTheme.GetCheckBoxSize
 * loads, so that method must run first.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Prinotix.Drawing;
using ContentAlignment = System.Drawing.ContentAlignment;

namespace Prinotix.Forms.VisualStyles
{
    /// <summary>
    /// Adapted from System.Windows.Forms.ButtonRenderer / RadioButtonRenderer / CheckBoxRenderer
    /// but with custom colors support and better graphics quality
    /// </summary>
    public static class ButtonRenderer
    {
        /// <summary>
        /// Draws a check box for the given hover state. Button appearance is delegated to
        /// ButtonPaint, with Checked as the checked look. Any other appearance gets a filled
        /// square, a check mark, an outline, an optional flat border and text.
        /// </summary>
        internal static void CheckBoxButtonPaint(System.Windows.Forms.CheckBox button, bool mouseOver, PaintEventArgs e)
        {
            if (button.Appearance == Appearance.Button)
            {
                ButtonPaint(button, mouseOver, e, button.Checked);
            }
            else
            {
                // Clearing to BackColor first gives every later step a blank surface, so nothing
                // from an earlier paint stays visible.
                e.Graphics.Clear(button.BackColor);

                //set better text rendering
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

                //smooth edges
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                e.Graphics.SmoothingMode = SmoothingMode.HighQuality;

                // The glyph bitmap is loaded by ColorTheme.GetCheckBoxSize, and its size drives
                // the text layout below.
                Image image = ColorTheme.CheckBox;
                Rectangle clientRectangle = button.ClientRectangle;
                Point point = Point.Empty;
                Rectangle rectangle = button.ClientRectangle;
                TextFormatFlags textFormatFlags;
                // ContentAlignment values are single bits, so these flag tests match only
                // MiddleLeft and TopLeft; every other alignment is handled as a glyph on the
                // right.
                if (button.CheckAlign.HasFlag(ContentAlignment.MiddleLeft) || button.CheckAlign.HasFlag(ContentAlignment.TopLeft))
                {
                    // Glyph on the left: the text area loses the glyph width plus Padding.Left and
                    // starts right after them. With a 100-pixel-wide control, a 16-pixel glyph and
                    // padding 3, the text gets X = 19 and width 81.
                    point = new(button.Padding.Left, (clientRectangle.Height - image.Height) / 2);
                    clientRectangle.Size -= new Size(image.Width + point.X, 0);
                    clientRectangle.Location = new(clientRectangle.X + image.Width + point.X, 0);
                    textFormatFlags = TextFormatFlags.Default;
                }
                else
                {
                    // Glyph on the right: only the width shrinks, so right-aligned text ends just
                    // before the glyph.
                    clientRectangle.Size -= new Size(image.Width, 0);
                    textFormatFlags = TextFormatFlags.Right;
                }
                //get the colors of the button
                Color color;
                if (button.Enabled)
                {
                    color = button.ForeColor;
                }
                else
                {
                    // Disabled text is the fore color blended toward the back color.
                    color = ColorTheme.GetDisabledColor(button.ForeColor, button.BackColor);
                }

                // The glyph area is the whole client rectangle shifted right by Padding.Left, with
                // its width left unchanged.
                rectangle.X += button.Padding.Left;
                // The fill square is the glyph's render bounds shrunk 3 pixels per side and then
                // moved 3 left. Example: for MiddleLeft in a 24-pixel-high area at X = 3 with a
                // 16-pixel glyph, bounds (5, 4, 16, 16) become (8, 7, 10, 10) and then (5, 7, 10,
                // 10).
                RectangleF rectangleF = CalcImageRenderBounds(image, rectangle, button.CheckAlign);
                rectangleF.Inflate(-3, -3);
                rectangleF.Location = new(rectangleF.Location.X - 3, rectangleF.Location.Y - 0);

                // A disabled box gets no fill, so the cleared back color shows inside its outline.
                if (button.Enabled)
                {
                    if (mouseOver)
                    {
                        using SolidBrush solidBrush = new(ThemeColors.CheckBoxMouseOverColor);
                        e.Graphics.FillRectangle(solidBrush, rectangleF);
                    }
                    else
                    {
                        //Fill this rectangle with a solid color!
                        using SolidBrush solidBrush = new(ThemeColors.CheckboxFillColor);
                        e.Graphics.FillRectangle(solidBrush, rectangleF);
                    }
                }

                // The check mark goes through DrawImage with the same area and alignment as the
                // box, so a disabled control gets the faded grayscale mark. The highlight bitmap
                // is used only while the control is enabled and hovered.
                if (button.Checked == true)
                {
                    Image checkImage;
                    if (button.Enabled && mouseOver)
                    {
                        checkImage = ColorTheme.CheckBoxCheckHightlight;
                    }
                    else
                    {
                        checkImage = ColorTheme.CheckBoxCheck;
                    }
                    DrawImage(e.Graphics, checkImage, rectangle, button.CheckAlign, button.Enabled);
                }

                // The outline uses the fill square truncated to whole pixels. Its color is the
                // fill color offset by -35 when disabled and by -20 when enabled.
                Rectangle outlineRectangle = new((int)rectangleF.X, (int)rectangleF.Y, (int)rectangleF.Width, (int)rectangleF.Height);
                Color border_color = Color.Empty;
                Color outlineColor;
                if (!button.Enabled)
                {
                    outlineColor = Colors.GetOffsetColor(ThemeColors.CheckboxFillColor, -35);
                }
                else
                {
                    // An extra border is drawn only for flat style with a positive BorderSize.
                    // While hovered, a hover color set on the derived CheckBox type wins;
                    // otherwise FlatAppearance.BorderColor is used. If both are empty,
                    // border_color stays empty and no border is drawn.
                    if (button.FlatStyle == FlatStyle.Flat && button.FlatAppearance.BorderSize > 0)
                    {
                        if (mouseOver && button is CheckBox checkBox && !checkBox.BorderHoverColor.IsEmpty)
                        {
                            border_color = checkBox.BorderHoverColor;
                        }
                        else if (!button.FlatAppearance.BorderColor.IsEmpty)
                        {
                            border_color = button.FlatAppearance.BorderColor;
                        }
                    }
                    outlineColor = Colors.GetOffsetColor(ThemeColors.CheckboxFillColor, -20);
                }
                using (Pen pen = new(outlineColor))
                {
                    e.Graphics.DrawRectangle(pen, outlineRectangle);
                }
                if (!border_color.IsEmpty)
                {
                    // DrawRectangle covers one pixel past Width and Height, so trimming keeps the
                    // right and bottom edges of this border inside the control.
                    rectangle.Height--;
                    rectangle.Width -= 2;
                    using Pen borderPen = new(border_color);
                    e.Graphics.DrawRectangle(borderPen, rectangle);
                }

                // Blank or whitespace-only text draws nothing. Other text is centered vertically
                // in the area beside the glyph, and NoPrefix shows an ampersand literally when
                // mnemonics are off.
                if (string.IsNullOrWhiteSpace(button.Text) == false)
                {
                    textFormatFlags |= TextFormatFlags.VerticalCenter;
                    if (button.UseMnemonic == false)
                    {
                        textFormatFlags |= TextFormatFlags.NoPrefix;
                    }
                    TextRenderer.DrawText(e.Graphics, button.Text, button.Font, clientRectangle, color, textFormatFlags);
                }
            }
        }

        /// <summary>
        /// Draws a radio button. Button appearance goes to ButtonPaint; otherwise a circle sized
        /// from the system radio glyph is filled, outlined, given a dot when checked, and followed
        /// by text.
        /// </summary>
        internal static void RadioButtonPaint(System.Windows.Forms.RadioButton button, bool mouseOver, PaintEventArgs e)
        {
            if (button.Appearance == Appearance.Button)
            {
                ButtonPaint(button, mouseOver, e, button.Checked);
            }
            else
            {
                e.Graphics.Clear(button.BackColor);
                // Only the size of the system renderer's checked glyph is used, grown by one pixel
                // each way; the system glyph itself is never drawn.
                Size glyphSize = RadioButtonRenderer.GetGlyphSize(e.Graphics, RadioButtonState.CheckedNormal);
                glyphSize += new Size(1, 1);
                Rectangle rectangle;
                Rectangle clientRectangle = button.ClientRectangle;
                TextFormatFlags textFormatFlags;
                Color color;
                // Left placement: the circle sits at Padding.Left, vertically centered, and the
                // text area starts after the circle and the padding.
                if (button.CheckAlign == ContentAlignment.MiddleLeft || button.CheckAlign == ContentAlignment.TopLeft)
                {
                    Point point = new(button.Padding.Left, (clientRectangle.Height - glyphSize.Height) / 2);
                    clientRectangle.Size -= new Size(glyphSize.Width + point.X, 0);
                    clientRectangle.Location = new(clientRectangle.X + glyphSize.Width + point.X, 0);
                    rectangle = new(point, glyphSize);
                    textFormatFlags = TextFormatFlags.Default;
                }
                else
                {
                    // Right placement: the circle touches the right edge and the text is
                    // right-aligned in the remaining width.
                    Point point = new(clientRectangle.Right - glyphSize.Width, (clientRectangle.Height - glyphSize.Height) / 2);
                    clientRectangle.Size -= new Size(glyphSize.Width, 0);
                    rectangle = new(point, glyphSize);
                    textFormatFlags = TextFormatFlags.Right;
                }                

                if (button.Enabled)
                {
                    color = button.ForeColor;
                }
                else
                {
                    color = ColorTheme.GetDisabledColor(button.ForeColor, button.BackColor);
                }
                                
                e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
                // The 2-pixel inset applies only to circles wider than 8 pixels. For example, a
                // 13-pixel system glyph becomes 14 and then a 10-pixel circle.
                if (rectangle.Width > 8)
                {
                    rectangle.Inflate(-2, -2);
                }
                if (button.Enabled)
                {
                    if (mouseOver)
                    {
                        using SolidBrush brush = new(ThemeColors.CheckBoxMouseOverColor);
                        e.Graphics.FillEllipse(brush, rectangle);
                    }
                    else
                    {
                        //Fill this rectangle with a solid color!
                        using SolidBrush brush = new(ThemeColors.CheckboxFillColor);
                        e.Graphics.FillEllipse(brush, rectangle);
                    }
                }

                using Pen pen = new(ThemeColors.CheckboxBorderColor, 1.5f);
                // The 1.5-pixel outline is drawn in every state, enabled or not.
                e.Graphics.DrawEllipse(pen, rectangle);
                if (button.Checked == true)
                {
                    int inset = rectangle.Width - 2;
                    if (inset > 0)
                    {
                        rectangle.Inflate(-inset, -inset);
                    }
                    Color dotColor;
                    // The dot is white while the control is enabled and hovered, and the theme's
                    // checked color otherwise, including when disabled.
                    if (button.Enabled && mouseOver)
                    {
                        dotColor = Color.White;
                    }
                    else
                    {
                        dotColor = ThemeColors.CheckboxCheckedColor;
                    }
                    using SolidBrush dotBrush = new(dotColor);
                    e.Graphics.FillEllipse(dotBrush, rectangle);
                }
                if (string.IsNullOrWhiteSpace(button.Text) == false)
                {
                    textFormatFlags |= TextFormatFlags.VerticalCenter;
                    if (button.UseMnemonic == false)
                    {
                        textFormatFlags |= TextFormatFlags.NoPrefix;
                    }
                    TextRenderer.DrawText(e.Graphics, button.Text, button.Font, clientRectangle, color, textFormatFlags);
                }
            }
        }

        /// <summary>
        /// Each thread gets its own cached instance. It is null until GetDisabledImageAttr first
        /// runs on that thread, so building it needs no locking.
        /// </summary>
        [ThreadStatic]
        private static ImageAttributes disabledImageAttr;

        /// <summary>
        /// Paints a push-style button. It is also used for check boxes and radio buttons with
        /// button appearance, where isChecked selects the checked look. Layers are drawn in order,
        /// so each later step paints over the earlier ones.
        /// </summary>
        internal static void ButtonPaint(ButtonBase button, bool mouseOver, PaintEventArgs e, bool isChecked = false)
        {
            // Returns the client rectangle minus one pixel on the right and bottom. For example,
            // 75 by 23 becomes (0, 0, 74, 22), which DrawRectangle outlines exactly inside the
            // control.
            Rectangle GetClientRectangle()
            {
                Rectangle rectangle = button.ClientRectangle;

                rectangle.Inflate(-1, -1);
                rectangle.Y--;
                rectangle.Height++;
                rectangle.X--;
                rectangle.Width++;

                return rectangle;                
            }

            //get the colors of the button
            Color clientColor;
            // While enabled, hovering uses MouseOverBackColor, or a derived hover color when that
            // is empty. Setting MouseOverBackColor to Transparent turns hover coloring off, so the
            // checked or plain BackColor applies. Disabled buttons always use plain BackColor.
            if (button.Enabled)
            {
                if (mouseOver && button.FlatAppearance.MouseOverBackColor != Color.Transparent)
                {
                    if (button.FlatAppearance.MouseOverBackColor.IsEmpty)
                    {
                        clientColor = ColorTheme.GetButtonMouseOverColor(button.BackColor);
                    }
                    else
                    {
                        clientColor = button.FlatAppearance.MouseOverBackColor;
                    }
                }
                else if (isChecked)
                {
                    clientColor = ColorTheme.GetButtonCheckedColor(button.BackColor);
                }
                else
                {
                    clientColor = button.BackColor;
                }
            }
            else
            {
                clientColor = button.BackColor;
            }

            Rectangle border_rect, rectangle;
            // border_rect keeps the outline area for the border, pressed edge and focus frame,
            // while rectangle becomes the image area.
            border_rect = rectangle = GetClientRectangle();
            e.Graphics.Clear(clientColor);

            Image image = button.Image;
            bool hasText = false;
            // If the button has an image then inset it by Padding.
            if (image != null)
            {
                rectangle = new(rectangle.X + button.Padding.Left, rectangle.Y + button.Padding.Top,
                    rectangle.Width - (button.Padding.Left + button.Padding.Right),
                    rectangle.Height - (button.Padding.Top + button.Padding.Bottom));
            }
            // If the button has text then draw that too.
            if (string.IsNullOrWhiteSpace(button.Text) == false)
            {
                Color color;
                if (button.Enabled)
                {
                    // A hover fore color on the derived Button type applies only when it is set;
                    // otherwise ForeColor is used.
                    if (mouseOver && button is Button newButton && !newButton.ForeHoverColor.IsEmpty)
                    {
                        color = newButton.ForeHoverColor;
                    }
                    else
                    {
                        color = button.ForeColor;
                    }
                }
                else
                {
                    color = ColorTheme.GetDisabledColor(button.ForeColor, button.BackColor);
                }

                TextFormatFlags textFormatFlags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
                // TextFormatFlags.Default means top-left, so each case sets only the flags for its
                // column and row. An unlisted value keeps the centered default.
                switch (button.TextAlign)
                {
                    case ContentAlignment.TopLeft:
                        textFormatFlags = TextFormatFlags.Default;
                        break;
                    case ContentAlignment.TopCenter:
                        textFormatFlags = TextFormatFlags.HorizontalCenter;
                        break;
                    case ContentAlignment.TopRight:
                        textFormatFlags = TextFormatFlags.Right;
                        break;
                    case ContentAlignment.MiddleLeft:
                        textFormatFlags = TextFormatFlags.VerticalCenter;
                        break;
                    case ContentAlignment.MiddleCenter:
                        textFormatFlags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
                        break;
                    case ContentAlignment.MiddleRight:
                        textFormatFlags = TextFormatFlags.Right | TextFormatFlags.VerticalCenter;
                        break;
                    case ContentAlignment.BottomLeft:
                        textFormatFlags = TextFormatFlags.Bottom;
                        break;
                    case ContentAlignment.BottomCenter:
                        textFormatFlags = TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter;
                        break;
                    case ContentAlignment.BottomRight:
                        textFormatFlags = TextFormatFlags.Bottom | TextFormatFlags.Right;
                        break;
                } 
                if (button.UseMnemonic == false)
                {
                    textFormatFlags |= TextFormatFlags.NoPrefix;
                }

                Rectangle client_rect = GetClientRectangle();
                // A non-empty Margin insets the text rectangle on each side.
                if (button.Margin != Padding.Empty)
                {
                    client_rect.X += button.Margin.Left;
                    client_rect.Y += button.Margin.Top;
                    client_rect.Width -= button.Margin.Left + button.Margin.Right;
                    client_rect.Height -= button.Margin.Top + button.Margin.Bottom;
                }                
                // With both an image and text, the two are laid out as one block. The text width
                // is capped by what fits beside the image and a 6-pixel gap, and the block is then
                // placed by the text's horizontal flags.
                if (image != null)
                {
                    Rectangle content = rectangle;
                    content.Inflate(-2, 0);
                    Rectangle imageRenderBounds = Rectangle.Round(CalcImageRenderBounds(image, content, button.ImageAlign));
                    // Example: content X = 5 and width 100, an image 16 wide, and text measuring
                    // 40. The available width is 78, the text width 40 and the block 62. A
                    // centered block starts at 5 + 19 = 24, so a left image sits at X = 24 and the
                    // text at X = 46.
                    int textWidth = Math.Max(0, content.Width - imageRenderBounds.Width - 6);
                    // NoPadding is set before measuring so that the same flags both measure and
                    // draw the text.
                    textFormatFlags |= TextFormatFlags.NoPadding;
                    Size textSize = TextRenderer.MeasureText(e.Graphics, button.Text, button.Font, new Size(textWidth, Math.Max(1, content.Height)), textFormatFlags);
                    textWidth = Math.Min(textWidth, textSize.Width);
                    int totalWidth = imageRenderBounds.Width + 6 + textWidth;
                    int totalLeft = content.Left;
                    if ((textFormatFlags & TextFormatFlags.Right) != 0)
                    {
                        totalLeft += content.Width - totalWidth;
                    }
                    else if ((textFormatFlags & TextFormatFlags.HorizontalCenter) != 0)
                    {
                        totalLeft += (content.Width - totalWidth) / 2;
                    }

                    // Any right-hand ImageAlign puts the text first and the image after it; the
                    // top, middle and bottom variants are treated alike. The image keeps its
                    // vertical position from the render bounds.
                    bool imageOnRight = button.ImageAlign == ContentAlignment.TopRight
                        || button.ImageAlign == ContentAlignment.MiddleRight
                        || button.ImageAlign == ContentAlignment.BottomRight;

                    rectangle = new Rectangle(imageOnRight ? totalLeft + textWidth + 6 : totalLeft,
                        imageRenderBounds.Y, imageRenderBounds.Width, imageRenderBounds.Height);
                    client_rect = new Rectangle(imageOnRight ? totalLeft : rectangle.Right + 6,
                        content.Y, textWidth, content.Height);
                    // hasText switches the image alignment to MiddleCenter below. In a rectangle
                    // already sized to the image, that leaves the image where it was placed.
                    hasText = true;
                }
                TextRenderer.DrawText(e.Graphics, button.Text, button.Font, client_rect, color, textFormatFlags);
            }

            ImageLayout layout = ImageLayout.None;
            ContentAlignment contentAlignment = hasText ? ContentAlignment.MiddleCenter : button.ImageAlign;
            // Without a foreground image, the background image is drawn instead, always centered.
            // Only Stretch changes the area, to the full client rectangle grown by one pixel on
            // every side. CalcImageRenderBounds positions Tile and Zoom like plain placement.
            if (image == null)
            {
                image = button.BackgroundImage;
                contentAlignment = ContentAlignment.MiddleCenter;
                layout = button.BackgroundImageLayout;
                switch (layout)
                {
                    case ImageLayout.Stretch:
                        rectangle = button.ClientRectangle;
                        rectangle.Inflate(1, 1);
                        break;
                }
            }            
            if (image != null)
            {
                DrawImage(e.Graphics, image, rectangle, contentAlignment, button.Enabled, layout);
            }

            // Draw the border
            if (button.FlatStyle == FlatStyle.Flat || button.FlatStyle == FlatStyle.Popup)
            {
                // Flat and Popup buttons with a positive BorderSize get an outline. An empty
                // BorderColor is derived from BackColor, and a disabled button blends the border
                // color toward BackColor.
                if (button.FlatAppearance.BorderSize > 0)
                {
                    Color color_border = button.FlatAppearance.BorderColor;
                    if (color_border == Color.Empty)
                    {
                        color_border = ColorTheme.GetBorderColor(button.BackColor);
                    }
                    if (!button.Enabled)
                    {
                        color_border = ColorTheme.GetDisabledColor(color_border, button.BackColor);
                    }
                    using Pen pen = new(color_border);
                    e.Graphics.DrawRectangle(pen, border_rect);
                }
            }

            // Draw bottom/right edge decoration when checked or pressed
            if (button.FlatAppearance.BorderSize > 0)
            {
                // Checked buttons, or hovered ones while the left button is down according to the
                // global Control.MouseButtons, get a lighter bottom and right edge. This applies
                // in any FlatStyle as long as BorderSize is positive.
                if (isChecked || (mouseOver && Control.MouseButtons == MouseButtons.Left))
                {
                    Color color = Colors.GetOffsetColor(ColorTheme.GetBorderColor(button.BackColor), 25);
                    Point[] array =
                    {
                        new Point(border_rect.Left, border_rect.Bottom), new Point(border_rect.Right, border_rect.Bottom),
                        new Point(border_rect.Right, border_rect.Top)
                    };

                    using Pen pen = new(color);
                    e.Graphics.DrawLines(pen, array);
                }
            }

            // Draw a focus rectangle if we have the focus
            if (button.Focused && button.Enabled && button.FlatAppearance.BorderSize > 0)
            {
                using Pen pen = new(ThemeColors.CheckBoxMouseOverColor, 0.5f);
                // The half-width pen in the check box hover color draws over the outline drawn
                // above.
                e.Graphics.DrawRectangle(pen, border_rect);
            }
        }

        /// <summary>
        /// Places the image with CalcImageRenderBounds and draws it scaled to those bounds. A null
        /// image or graphics does nothing, and a disabled control takes the grayscale path instead.
        /// </summary>
        internal static void DrawImage(Graphics g, Image image, Rectangle imageRect, ContentAlignment align, bool enabled, ImageLayout layout = ImageLayout.None)
        {
            if (image == null || g == null)
            {
                return;
            }

            RectangleF rect = CalcImageRenderBounds(image, imageRect, align, layout);
            if (!enabled)
            {
                // draw a faded grey-scaled version of the image
                DrawImageDisabled(g, image, rect);
                return;
            }
            g.DrawImage(image, x: rect.X, y: rect.Y, width: rect.Width, height: rect.Height);
        }

        /// <summary>
        /// Computes where an image goes inside rectangle. When the image overflows, the larger
        /// overflow is subtracted from both width and height: a 32 by 24 image in a 20 by 30 area
        /// overflows width by 12 and is sized 20 by 12. Stretch returns the area itself; every
        /// other layout is positioned by align.
        /// </summary>
        private static RectangleF CalcImageRenderBounds(Image image, Rectangle rectangle, ContentAlignment align, ImageLayout layout = ImageLayout.None)
        {
            int x = rectangle.X;
            int width = 0;
            int height = 0;

            if (rectangle.Width < image.Width)
            {
                width = image.Width - rectangle.Width;
            }
            if (rectangle.Height < image.Height)
            {
                height = image.Height - rectangle.Height;
            }

            int shrink = Math.Max(width, height);
            Size size = new(image.Width - shrink, image.Height - shrink);

            switch (layout)
            {
                case ImageLayout.Stretch:
                    return rectangle;
                
                case ImageLayout.Tile:
                case ImageLayout.Zoom:
                default:
                    // The default position is 2 pixels in from the top-left. Centered, right and
                    // bottom cases replace only their own axis, so TopCenter keeps y = Y + 2.
                    x = rectangle.X + 2;
                    int y = rectangle.Y + 2;
                    switch (align)
                    {
                        case ContentAlignment.TopLeft:
                        default:
                            break;

                        case ContentAlignment.TopCenter:
                            x = CalcX();
                            break;

                        case ContentAlignment.TopRight:
                            x = CalcX2();
                            break;

                        case ContentAlignment.MiddleLeft:
                            y = CalcY();
                            break;

                        case ContentAlignment.MiddleCenter:
                            x = CalcX();
                            y = CalcY();
                            break;

                        case ContentAlignment.MiddleRight:
                            x = CalcX2();
                            y = CalcY();
                            break;

                        case ContentAlignment.BottomLeft:
                            y = CalcY2();
                            break;

                        case ContentAlignment.BottomCenter:
                            x = CalcX();
                            y = CalcY2();
                            break;

                        case ContentAlignment.BottomRight:
                            x = CalcX2();
                            y = CalcY2();
                            break;
                    }
                    return new Rectangle(x, y, size.Width, size.Height);
            }            

            int CalcX() => rectangle.X + (rectangle.Width - size.Width) / 2;

            // Right placement is flush with the right edge, without the 2-pixel inset.
            int CalcX2() => x = rectangle.X + rectangle.Width - size.Width;

            int CalcY() => rectangle.Y + (rectangle.Height - size.Height) / 2;

            // Bottom placement leaves 4 pixels below the image. If that would put it at or above
            // 0, it moves back down 4, so a 16-pixel image in a 20-pixel area at Y = 0 gets 4
            // rather than 0.
            int CalcY2()
            {
                int value = rectangle.Y + rectangle.Height - 4 - size.Height;
                if (value <= 0)
                {
                    value += 4;
                }
                return value;
            }
        }

        /// <summary>
        /// Draws with the shared grayscale attributes into the bounds truncated to whole pixels.
        /// The source region starts at the image's top-left corner and spans the destination size
        /// in pixels. Null arguments throw ArgumentNullException, although DrawImage returns early
        /// on nulls before calling here.
        /// </summary>
        private static void DrawImageDisabled(Graphics graphics, Image image, RectangleF rectangle)
        {
            if (graphics == null)
            {
                throw new ArgumentNullException(nameof(graphics));
            }
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }
            Rectangle destRect = new((int)rectangle.X, (int)rectangle.Y, (int)rectangle.Width, (int)rectangle.Height);
            graphics.DrawImage(image, destRect, 0, 0, rectangle.Width, rectangle.Height, GraphicsUnit.Pixel, GetDisabledImageAttr());
        }

        /// <summary>
        /// Builds the attributes once per thread. The matrix's first three columns are equal, so
        /// red, green and blue come out as the same weighted sum and the image turns gray. The last
        /// row adds a constant to each color channel, lightening it.
        /// </summary>
        private static ImageAttributes GetDisabledImageAttr()
        {
            if (disabledImageAttr == null)
            {
                disabledImageAttr = new();
                ColorMatrix colorMatrix = new(
                    [
                        [ 0.2125f, 0.2125f, 0.2125f,  0f,   0f],
                        [ 0.2577f, 0.2577f, 0.2577f,  0f,   0f],
                        [0.0361f,  0.0361f, 0.0361f,  0f,   0f],
                        [     0f,       0f,      0f,  1f,   0f],
                        [  0.38f,    0.38f,   0.38f,  0f,  1f]
                        ]
                );
                // Matrix33 scales alpha, so 0.5 draws the image at half opacity.
                colorMatrix.Matrix33 = 0.5f;
                // No color key is applied, so no color becomes transparent.
                disabledImageAttr.ClearColorKey();
                disabledImageAttr.SetColorMatrix(colorMatrix);
            }
            return disabledImageAttr;
        }
    }
}
