/*
 * Turns SVG bytes into a GDI+ image with the Svg library, optionally matching the viewBox aspect
 * ratio, recolouring fills and strokes by inverting and/or blending toward a mix colour, and
 * finally rescaling to a target size with bicubic interpolation. Every public GetImage overload
 * ends in RenderSvg, which parses the document, sizes it, walks the element tree through
 * ChangeFill and draws it. ChangeFill passes a single list of already-recoloured colour servers
 * through the whole recursion, and GetColor returns any server already in that list unchanged.
 */
using Svg;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;

namespace Prinotix.Drawing
{
    /// <summary>
    /// Svgファイルをイメージに変換を扱います。
    /// </summary>
    public static class SvgRender
    {
        /// <summary>
        /// svgのバイト配列から画像にレンダリングして返します。
        /// </summary>
        /// <returns>レンダリングした画像</returns>
        public static Image GetImage(byte[] svgBytes, Size targetSize, Size renderSize
            , bool fit, bool invert
            , params Color[] skipcolors)
        {
            // Renders at renderSize first and passes Color.Empty with a zero percent, so this
            // overload never mixes colours. When fit is set, the render can be narrower on one
            // axis, but it is still drawn into the full target rectangle below.
            var image = RenderSvg(svgBytes, renderSize.Width, renderSize.Height
                , fit, invert, Color.Empty, 0, skipcolors);

            // When the sizes match, the rendered image itself is returned and the caller owns its
            // disposal.
            if (targetSize == renderSize)
            {
                return image;
            }
            else
            {
                var bmp = new Bitmap(targetSize.Width, targetSize.Height);

                using (Graphics g = Graphics.FromImage(bmp))
                {
                    // 補間方法を最高品質に設定
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;

                    // 滑らかに描写。テキストのギザギザが消えます。
                    g.SmoothingMode = SmoothingMode.AntiAlias;

                    // 新しいサイズの画像を元の画像に描画
                    g.DrawImage(image, new Rectangle(0, 0, targetSize.Width, targetSize.Height));
                    // Only the resized bitmap leaves this method, so the intermediate render is
                    // disposed here after it has been drawn.
                    image.Dispose();
                }
                return bmp;
            }
        }

        /// <summary>
        /// svgのバイト配列から画像にレンダリングして返します。
        /// </summary>
        /// <returns>レンダリングした画像</returns>
        public static Image GetImage(byte[] svgBytes, int targetSize, int renderSize
            , bool fit, bool invert, Color mixColor,float mixPercent = 0.25f
            , params Color[] skipcolors)
        {
            // Square variant of the overload above that forwards mixColor and mixPercent, so
            // colours can be blended as well as inverted.
            var image = RenderSvg(svgBytes, renderSize, renderSize, fit, invert, mixColor , mixPercent, skipcolors);
            if (targetSize == renderSize)
            {
                return image;
            }
            else
            {
                var bmp = new Bitmap(targetSize, targetSize);

                using (Graphics g = Graphics.FromImage(bmp))
                {
                    // 補間方法を最高品質に設定
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;

                    // 滑らかに描写。テキストのギザギザが消えます。
                    g.SmoothingMode = SmoothingMode.AntiAlias;

                    // 新しいサイズの画像を元の画像に描画
                    g.DrawImage(image, new Rectangle(0, 0, targetSize, targetSize));
                    image.Dispose();
                }
                return bmp;
            }
        }

        /// <summary>
        /// svgのバイト配列から画像にレンダリングして返します。
        /// </summary>
        /// <returns>レンダリングした画像</returns>
        public static Image GetImage(byte[] svgBytes, int targetSize, int renderSize, bool fit)
            => GetImage(svgBytes, new Size(targetSize, targetSize), new Size(renderSize, renderSize), fit, false, Array.Empty<Color>());

        /// <summary>
        /// svgのバイト配列から画像にレンダリングして返します。
        /// </summary>
        /// <returns>レンダリングした画像</returns>
        public static Image GetImage(byte[] svgBytes, Size size, bool fit)
            => GetImage(svgBytes, size, size, fit, false, Array.Empty<Color>());


        private static Image RenderSvg(byte[] svgBytes
            , int width, int height, bool fit, bool invert
            , Color mixColor, float mixPercent,
            params Color[] skipcolors)
        {
            using (var ms = new MemoryStream(svgBytes))
            {
                var svg = SvgDocument.Open<SvgDocument>(ms);
                // Gives the root a black colour when it has none, because ChangeFill reads
                // element.Color as the base colour for recolouring.
                if (!svg.ContainsAttribute("color"))
                    svg.Color = new SvgColourServer(Color.Black);

                if (fit)
                {
                    float w = svg.ViewBox.Width;
                    float h = svg.ViewBox.Height;
                    // A missing or zero-sized viewBox skips fitting and keeps the requested size.
                    if (w > 0 && h > 0)
                    {
                        float ratio = w / h;
                        // Shrinks whichever axis is too large for the viewBox ratio: a 200x100
                        // viewBox (ratio 2) with a 300x300 request gives 300x150, and with a
                        // 400x100 request it gives 200x100.
                        if ((float)width / height > ratio)
                        {
                            width = (int)(height * ratio);
                        }
                        else
                        {
                            height = (int)(width / ratio);
                        }
                    }
                }

                svg.Width = width;
                svg.Height = height;
                // One list per render, shared by every recursive ChangeFill call.
                List<SvgColourServer> checkColors = new List<SvgColourServer>();
                ChangeFill(svg, checkColors, invert, mixColor, mixPercent, skipcolors);
                return svg.Draw();
            }
        }

        /// <summary>
        /// svgで修正されていないものは
        /// すべてカラーを指定する。
        /// 指定するのはcolorのみ。
        /// </summary>
        /// <param name="element">svgエレメント。最初は通常のsvg</param>
        private static void ChangeFill(SvgElement element, List<SvgColourServer> checkColors,
            bool invert, Color mixColor, float mixPercent,
            params Color[]  skipcolors)
        {
            // Recolours the current element in order: fill when its rule is not NonZero, then
            // stroke, then any remaining solid fill, then a path fill, with isDraw stopping the
            // later fill branches once something has changed.
            void DrawElement(SvgColourServer svgColor)
            {
                var isDraw = false;
                //fill設定がある場合
                if(element.Fill != null && element.Fill.FillRule != SvgFillRule.NonZero)
                {
                    // Replaces the fill with the recoloured base colour; it is registered only
                    // when GetColor returns a server, which it does not do for a null base.
                    element.Fill = GetColor(svgColor);
                    if (element.Fill is SvgColourServer colorServer)
                    {
                        checkColors.Add(colorServer);
                        isDraw = true;
                    }
                        
                }

                //Stroke
                if (element.Stroke != null && element.Stroke.StrokeWidth > 0)
                {
                    // Stroke widths below 1.5 become 2, so 1 becomes 2 while 1.5 is left
                    // unchanged.
                    if (element.Stroke.StrokeWidth < 1.5)
                    {
                        element.Stroke.StrokeWidth = 2;
                    }
                    if (element.Stroke != SvgPaintServer.None)
                    {
                        // A solid-colour stroke is recoloured from its own colour, while any other
                        // stroke takes the element's base colour.
                        if (element.Stroke is SvgColourServer colorServer)
                        {
                            element.Stroke = GetColor(colorServer);
                            //スキップカラー扱い
                            //すでに登録済みでもスキップカラーで戻るため登録する
                        }
                        else
                        {
                            element.Stroke = GetColor(svgColor);
                            //スキップカラー扱い
                            //すでに登録済みでもスキップカラーで戻るため登録する
                        }
                    }
                    else
                    {
                        element.Stroke = GetColor(svgColor);
                    }
                    // Registering the result makes later GetColor calls return this server
                    // unchanged.
                    checkColors.Add((SvgColourServer)element.Stroke);
                    isDraw = true;
                }

                // Runs only when neither the fill-rule branch nor the stroke branch changed
                // anything, and recolours a solid fill from its own colour.
                if(!isDraw && element.Fill != null && element.Fill != SvgPaintServer.None)
                {
                    if (element.Fill is SvgColourServer colorServer)
                    {
                        element.Fill = GetColor(colorServer);
                        checkColors.Add(element.Fill as SvgColourServer);
                        isDraw = true;
                    }
                }

                //pathは必ずチェンジする
                if (!isDraw  && element.Fill != null && element.Fill != SvgPaintServer.None && element is SvgPath)
                {
                    element.Fill = GetColor(svgColor);
                    checkColors.Add(element.Fill as SvgColourServer);
                    isDraw = true;
                }
            }

            // Returns null for null input, and returns the same server for registered servers or
            // skip colours. Otherwise it inverts and/or mixes the colour, returning a new server
            // only when something actually changes.
            SvgColourServer GetColor(SvgColourServer colorServer)
            {
                if (colorServer == null) return null;
                //skipに含むものはそのまま返す
                if (checkColors.Contains(colorServer) ||
                    skipcolors.Contains(colorServer.Colour)) return colorServer;

                if (invert)
                {
                    // Inversion comes before mixing, so the mix colour blends into the inverted
                    // colour.
                    var color = InverColor(colorServer.Colour);
                    if (mixColor != Color.Empty && mixPercent > 0f)
                    {
                        color = Mix(color, mixColor, mixPercent);
                    }
                    return new SvgColourServer(color);
                }
                else
                {
                    if (mixColor != Color.Empty && mixPercent > 0f)
                        return new SvgColourServer(Mix(colorServer.Colour, mixColor, mixPercent));
                    else
                        return colorServer;
                }
            }
            if (element == null) return;
            // The base colour is the element's Color when that is a solid colour server; otherwise
            // it is null.
            DrawElement(element?.Color as SvgColourServer);
            if (element.Children.Count > 0)
            {
                foreach (SvgElement child in element.Children)
                {
                    ChangeFill(child, checkColors, invert, mixColor, mixPercent, skipcolors);
                }
            }
        }

        private static Color InverColor(Color color)
        {
            // XOR with 0xffffff flips only the RGB bits and keeps alpha, so opaque red FF0000
            // becomes 00FFFF.
            return Color.FromArgb(color.ToArgb() ^ 0xffffff);
        }
        private static Color Mix(Color from, Color to, float percent)
        {
            if (from == to) return from;
            // Blends each ARGB channel linearly and truncates: with percent 0.25, an R of 200
            // mixed toward 0 gives 200*0.75 = 150.
            var p1 = 1.0f - percent;
            var color = Color.FromArgb((int)(from.A * p1 + to.A * percent),
                (int)(from.R * p1 + to.R * percent),
                (int)(from.G * p1 + to.G * percent),
                (int)(from.B * p1 + to.B * percent));
            return color;
        }
    }
}
