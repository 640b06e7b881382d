/*
 * Three case-insensitive sets of extensions, each with its leading dot, are tested by the
 * extension methods through GetExtension. That method accepts a full path, a file name or a bare
 * extension, and turns null or empty input into an empty string that no set contains.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Prinotix
{
    /// <summary>
    /// Which files the previews can show, by extension: images that System.Drawing reads, images
    /// only FreeImage reads, and video or sound. Each test takes a path or an extension.
    /// </summary>
    public static partial class Formats
    {
        /// <summary>
        /// Images that System.Drawing reads.
        /// </summary>
        private static readonly HashSet<string> DotnetImages = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".bmp", ".dib", ".gif", ".jpg", ".jpeg", ".jpe", ".jfif", ".png", ".tif", ".tiff", ".ico"
        };

        /// <summary>
        /// Images only FreeImage reads.
        /// </summary>
        private static readonly HashSet<string> FreeImages = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".tga", ".targa", ".psd", ".exr", ".hdr", ".dds", ".jp2", ".j2k", ".jng", ".pcx", ".pbm", ".pgm",
            ".ppm", ".pfm", ".iff", ".lbm", ".sgi", ".rgb", ".rgba", ".pct", ".pict", ".pic", ".ras", ".xbm",
            ".xpm", ".webp", ".wbmp", ".koa", ".mng", ".g3", ".cr2", ".crw", ".nef", ".dng", ".raw", ".arw", ".orf"
        };

        /// <summary>
        /// Video and sound files.
        /// </summary>
        private static readonly HashSet<string> Media = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".avi", ".mp4", ".m4v", ".mov", ".wmv", ".mkv", ".mpg", ".mpeg", ".webm", ".flv", ".3gp",
            ".mp3", ".wav", ".wma", ".ogg", ".flac", ".aac", ".m4a"
        };

        public static bool IsDotnetImageFormat(this string file) => DotnetImages.Contains(GetExtension(file));

        public static bool IsFreeImageFormat(this string file) => FreeImages.Contains(GetExtension(file));

        public static bool IsMediaFormat(this string file) => Media.Contains(GetExtension(file));

        /// <summary>
        /// Every image extension the previews can read, with its leading dot.
        /// </summary>
        public static List<string> GetKnownImageFormats() => DotnetImages.Concat(FreeImages).ToList();

        private static string GetExtension(string file)
        {
            if (string.IsNullOrEmpty(file))
                return string.Empty;

            // Text with no path separator and no dot past its first character counts as an
            // extension: "png" and ".png" both give ".png". "photo.png" has its dot at index 5, so
            // it goes to Path.GetExtension.
            if (file.IndexOfAny(new[] { '\\', '/' }) < 0 && file.LastIndexOf('.') <= 0)
                return file[0] == '.' ? file : "." + file;

            try
            {
                // Path.GetExtension can throw ArgumentException on characters invalid in a path;
                // the fallback then takes the text from the last dot, so "a<b.png" still gives
                // ".png".
                return Path.GetExtension(file);
            }
            catch (ArgumentException)
            {
                int dot = file.LastIndexOf('.');
                return dot < 0 ? string.Empty : file.Substring(dot);
            }
        }
    }
}
