using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;

namespace Prinotix.Manager.Assets.AssignPreviews
{
    /// <summary>
    /// Keeps one image of each picture in a gallery: a later file with the same bytes, or the same
    /// picture saved again (equal 8x8 average hash and mean colour), is dropped; the first in the order stays.
    /// </summary>
    public static class PreviewDuplicateFilter
    {
        public static void RemoveSameImageDuplicates(List<string> previews, Action<string> log, Func<bool> isCancelled)
        {
            if (previews == null || previews.Count < 2) return;
            var seen = new HashSet<string>(StringComparer.Ordinal);
            for (var i = 0; i < previews.Count; i++)
            {
                if (isCancelled?.Invoke() == true) return;
                var keys = Keys(previews[i]);
                var duplicate = false;
                foreach (var key in keys) duplicate |= seen.Contains(key);
                if (duplicate)
                {
                    log?.Invoke("[Duplicates] " + Path.GetFileName(previews[i]) + ": same image as an earlier preview, removed");
                    previews.RemoveAt(i--);
                    continue;
                }
                foreach (var key in keys) seen.Add(key);
            }
        }

        private static List<string> Keys(string file)
        {
            var keys = new List<string>(2);
            try
            {
                using (var md5 = MD5.Create())
                using (var stream = File.OpenRead(file))
                    keys.Add("b" + Convert.ToBase64String(md5.ComputeHash(stream)));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return keys;
            }
            try
            {
                using (var image = Image.FromFile(file))
                using (var small = new Bitmap(image, 8, 8))
                {
                    var grey = new int[64];
                    int sum = 0, r = 0, g = 0, b = 0;
                    for (var p = 0; p < 64; p++)
                    {
                        var c = small.GetPixel(p % 8, p / 8);
                        grey[p] = (c.R * 30 + c.G * 59 + c.B * 11) / 100;
                        sum += grey[p];
                        r += c.R; g += c.G; b += c.B;
                    }
                    ulong hash = 0;
                    for (var p = 0; p < 64; p++)
                        if (grey[p] * 64 >= sum) hash |= 1UL << p;
                    // The mean colour tells apart flat pictures, whose hash bits are all alike.
                    keys.Add("p" + hash.ToString("x16") + "/" + r / 64 / 16 + "," + g / 64 / 16 + "," + b / 64 / 16 + "/" + image.Width * 1.0 / image.Height);
                }
            }
            catch (Exception ex) when (ex is OutOfMemoryException || ex is ArgumentException || ex is IOException || ex is System.Runtime.InteropServices.ExternalException)
            {
                // A picture that cannot be decoded is compared by its bytes only.
            }
            return keys;
        }
    }
}
