/*
 * Gives each test its own folder under a shared prinotix-tests temp folder. The folder's name is
 * the test's label plus eight hex characters of a new GUID. It also writes solid-colour PNG images
 * into such folders, 32 by 24 pixels unless a size is given.
 */
using System;
using System.IO;

namespace Prinotix.Tests
{
    /// <summary>A fresh folder under the temp folder for one test, and small images to put in it.</summary>
    internal static class TestFiles
    {
        public static string NewFolder(string name)
        {
            var dir = Path.Combine(Path.GetTempPath(), "prinotix-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Png(string dir, string name, System.Drawing.Color color, int width = 32, int height = 24)
        {
            var path = Path.Combine(dir, name);
            using (var bmp = new System.Drawing.Bitmap(width, height))
            {
                using (var g = System.Drawing.Graphics.FromImage(bmp))
                    g.Clear(color);
                bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            return path;
        }
    }
}
