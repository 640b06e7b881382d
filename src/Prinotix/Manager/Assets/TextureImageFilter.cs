using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;

namespace Prinotix.Manager.Assets
{
    /// <summary>
    /// Tells the texture maps among a model's images from its previews: by the map's name
    /// (rock_diff.jpg, wood_normal_2.png), and by the pixels: a normal map is mostly the flat normal's
    /// light blue, a solid colour image holds a single colour.
    /// </summary>
    public static class TextureImageFilter
    {
        /// <summary>The map token, as a word of its own, optionally followed by a variant (_2, _var1).</summary>
        private static readonly Regex TextureSuffix = new Regex(
            @"(?:^|[\s_\-.])(?:diff(?:use)?|dif|col(?:or|our)?|basecolou?r|base_colou?r|albedo|alb|norm(?:al)?|nrm|nor|nrml|bump|bmp|rough(?:ness)?|rgh|gloss(?:iness)?|gls|spec(?:ular)?|spc|metal(?:lic|ness)?|mtl|ao|occlusion|ambientocclusion|height|hgt|disp(?:lacement)?|opacity|alpha|mask|emiss(?:ion|ive)?|emit|refl(?:ection)?|refr(?:action)?|sss|cavity|translucency|ior|orm|arm)(?:[\s_\-.]*(?:var)?\d+)?(?:\.[^.]+)?$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private static readonly ConcurrentDictionary<string, bool> SolidCache = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Pixels sampled per side of an image.</summary>
        private const int Samples = 32;

        public static bool HasTextureSuffix(string fileName)
        {
            var name = Path.GetFileNameWithoutExtension(fileName ?? string.Empty);
            return TextureSuffix.IsMatch(name);
        }

        public static void ResetSolidCache() => SolidCache.Clear();

        /// <summary>The images that are texture maps: by name, as normal maps or as solid colour.</summary>
        public static HashSet<string> FindTextures(IEnumerable<string> files, Func<bool> isCancelled, Action<string> log)
        {
            var textures = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var file in files)
            {
                if (isCancelled?.Invoke() == true) break;
                if (HasTextureSuffix(file))
                {
                    textures.Add(file);
                    continue;
                }
                var kind = Classify(file);
                if (kind == null) continue;
                log?.Invoke("[Textures] " + Path.GetFileName(file) + ": " + kind);
                textures.Add(file);
            }
            return textures;
        }

        public static HashSet<string> FindNormalMaps(IEnumerable<string> files, Func<bool> isCancelled, Action<string> log)
        {
            var maps = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var file in files)
            {
                if (isCancelled?.Invoke() == true) break;
                if (Classify(file) != "normal map") continue;
                log?.Invoke("[Textures] " + Path.GetFileName(file) + ": normal map");
                maps.Add(file);
            }
            return maps;
        }

        public static bool IsSolidColor(string path)
        {
            return SolidCache.GetOrAdd(path, p => Classify(p) == "solid color");
        }

        /// <summary>"normal map", "solid color", or null for a picture (or one that cannot be read).</summary>
        private static string Classify(string path)
        {
            Color[] pixels;
            try
            {
                using (var image = Image.FromFile(path))
                using (var small = new Bitmap(image, Samples, Samples))
                {
                    pixels = new Color[Samples * Samples];
                    for (var y = 0; y < Samples; y++)
                        for (var x = 0; x < Samples; x++)
                            pixels[y * Samples + x] = small.GetPixel(x, y);
                }
            }
            catch (Exception ex) when (ex is OutOfMemoryException || ex is ArgumentException || ex is IOException || ex is System.Runtime.InteropServices.ExternalException)
            {
                return null;
            }

            int minR = 255, maxR = 0, minG = 255, maxG = 0, minB = 255, maxB = 0, bluish = 0;
            foreach (var p in pixels)
            {
                minR = Math.Min(minR, p.R); maxR = Math.Max(maxR, p.R);
                minG = Math.Min(minG, p.G); maxG = Math.Max(maxG, p.G);
                minB = Math.Min(minB, p.B); maxB = Math.Max(maxB, p.B);
                // A tangent-space normal: blue high, red and green around the middle.
                if (p.B > 180 && Math.Abs(p.R - 128) < 70 && Math.Abs(p.G - 128) < 70) bluish++;
            }
            if (maxR - minR <= 6 && maxG - minG <= 6 && maxB - minB <= 6) return "solid color";
            return bluish >= pixels.Length * 0.9 ? "normal map" : null;
        }
    }
}
