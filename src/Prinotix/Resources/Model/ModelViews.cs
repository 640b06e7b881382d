using System;
using System.Drawing;
using System.Text.RegularExpressions;

namespace Prinotix.Resources.Model
{
    /// <summary>
    /// The object alone: the preview cropped to what differs from its background (the corner
    /// colour, or transparency), with a small margin, on a square.
    /// </summary>
    public static class ObjectView
    {
        public static Bitmap Create(Bitmap preview, out Rectangle cropped)
        {
            var background = preview.GetPixel(0, 0);
            int left = preview.Width, top = preview.Height, right = -1, bottom = -1;
            for (var y = 0; y < preview.Height; y++)
            {
                for (var x = 0; x < preview.Width; x++)
                {
                    var pixel = preview.GetPixel(x, y);
                    var differs = pixel.A > 16 && (background.A <= 16 || Math.Abs(pixel.R - background.R) + Math.Abs(pixel.G - background.G) + Math.Abs(pixel.B - background.B) > 48);
                    if (!differs) continue;
                    left = Math.Min(left, x);
                    top = Math.Min(top, y);
                    right = Math.Max(right, x);
                    bottom = Math.Max(bottom, y);
                }
            }
            cropped = right < 0 ? new Rectangle(0, 0, preview.Width, preview.Height) : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
            var margin = Math.Max(cropped.Width, cropped.Height) / 20;
            cropped.Inflate(margin, margin);
            cropped.Intersect(new Rectangle(0, 0, preview.Width, preview.Height));

            var side = Math.Max(cropped.Width, cropped.Height);
            var view = new Bitmap(side, side);
            using (var graphics = Graphics.FromImage(view))
            {
                graphics.Clear(background.A <= 16 ? Color.White : background);
                graphics.DrawImage(preview, new Rectangle((side - cropped.Width) / 2, (side - cropped.Height) / 2, cropped.Width, cropped.Height), cropped, GraphicsUnit.Pixel);
            }
            return view;
        }
    }

    /// <summary>Names from a Florence-2 caption ("A wooden chair with a red cushion.").</summary>
    public static class FlorenceNamer
    {
        private static readonly Regex Articles = new Regex(@"^(?:the|an?|this|that)\s+|\b(?:image|picture|photo|render(?:ing)?|3d model|model)\s+of\s+(?:an?\s+|the\s+)?", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        private static readonly Regex HeadEnd = new Regex(@"\s+(?:with|on|in|and|of|at|for|from|by|against|under|over|next|near|that|which|is|are)\b.*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>The whole caption as a name: no leading article, no closing punctuation.</summary>
        public static string FullName(string caption)
        {
            var text = Regex.Replace(caption ?? string.Empty, @"\s+", " ").Trim().TrimEnd('.', '!', '?', ',', ';', ':');
            text = Articles.Replace(text, string.Empty).Trim();
            return Regex.Replace(text, @"[\\/:*?""<>|]", string.Empty).Trim();
        }

        /// <summary>The subject alone: the full name up to its first preposition or clause.</summary>
        public static string ShortName(string caption)
        {
            var full = FullName(caption);
            var head = HeadEnd.Replace(full, string.Empty).Trim();
            return head.Length > 0 ? head : full;
        }
    }
}
