using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Prinotix.IO
{
    /// <summary>
    /// Path helpers that take both '\' and '/' as separators and answer an invalid path with an
    /// empty result instead of an exception.
    /// </summary>
    internal static partial class AssetPath
    {
        private static readonly char[] Separators = { '\\', '/' };

        /// <summary>
        /// The characters Windows refuses in a file name (this machine's own set is smaller).
        /// </summary>
        private static readonly char[] InvalidFileNameChars =
            Path.GetInvalidFileNameChars().Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }).Distinct().ToArray();

        public static string Combine(params string[] parts)
        {
            string result = string.Empty;
            foreach (var part in parts.Where(part => !string.IsNullOrEmpty(part)))
            {
                result = result.Length == 0
                    ? part
                    : result.TrimEnd(Separators) + SeparatorOf(result) + part.TrimStart(Separators);
            }

            return result;
        }

        public static string GetFileName(this string path)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;

            return path.Substring(path.LastIndexOfAny(Separators) + 1);
        }

        public static string GetFileNameWithoutExtension(string path)
        {
            var name = GetFileName(path);
            int dot = name.LastIndexOf('.');
            return dot < 0 ? name : name.Substring(0, dot);
        }

        /// <summary>
        /// The extension with its dot, or empty.
        /// </summary>
        public static string GetExtension(this string path)
        {
            var name = GetFileName(path);
            int dot = name.LastIndexOf('.');
            return dot < 0 || dot == name.Length - 1 ? string.Empty : name.Substring(dot);
        }

        public static string ChangeExtension(string path, string extension)
        {
            if (string.IsNullOrEmpty(path))
                return path;

            var name = GetFileName(path);
            int dot = name.LastIndexOf('.');
            var stem = dot < 0 ? path : path.Substring(0, path.Length - name.Length + dot);
            if (string.IsNullOrEmpty(extension))
                return stem;

            return stem + (extension[0] == '.' ? extension : "." + extension);
        }

        /// <summary>
        /// The path without the extension of its file name.
        /// </summary>
        public static string CleanFileExtension(string path) => ChangeExtension(path, null);

        /// <summary>
        /// The folder of the path; empty for a root or a bare name.
        /// </summary>
        public static string GetDirectoryName(string path)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;

            var trimmed = path.TrimEnd(Separators);
            int index = trimmed.LastIndexOfAny(Separators);
            if (index < 0 || trimmed.Length == 0 || trimmed == GetPathRoot(path).TrimEnd(Separators))
                return string.Empty;

            var directory = trimmed.Substring(0, index);
            // "C:\file" and "/file" keep their root's separator.
            return directory.Length == 0 || directory.EndsWith(":") ? trimmed.Substring(0, index + 1) : directory.TrimEnd(Separators);
        }

        /// <summary>
        /// "C:\", "\\server\share\" or "/"; empty for a relative path.
        /// </summary>
        public static string GetPathRoot(string path)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;

            if (path.Length >= 2 && path[1] == ':')
                return path.Length >= 3 && IsSeparator(path[2]) ? path.Substring(0, 3) : path.Substring(0, 2);

            if (path.Length > 2 && IsSeparator(path[0]) && IsSeparator(path[1]))
            {
                var parts = path.Substring(2).Split(Separators);
                return parts.Length >= 2 ? path.Substring(0, 2) + parts[0] + path[0] + parts[1] + path[0] : path;
            }

            return IsSeparator(path[0]) ? path.Substring(0, 1) : string.Empty;
        }

        public static bool IsPathRooted(string path) => GetPathRoot(path).Length > 0;

        public static string GetFullPath(this string path)
        {
            if (!IsLegalPath(path))
                return string.Empty;

            // A path on a drive (the catalogs' "C:\Categories\…" among them) is full as it is; off Windows
            // Path.GetFullPath would put it under the working folder.
            if (Path.DirectorySeparatorChar != '\\' && path.Length >= 3 && path[1] == ':' && IsSeparator(path[2]))
                return path;

            try
            {
                return Path.GetFullPath(path);
            }
            catch (Exception)
            {
                return path;
            }
        }

        /// <summary>
        /// Not blank and free of characters no path may hold.
        /// </summary>
        public static bool IsLegalPath(this string path)
            => !string.IsNullOrWhiteSpace(path) && path.IndexOfAny(Path.GetInvalidPathChars()) < 0;

        /// <summary>
        /// A legal rooted path whose folder and file names Windows accepts.
        /// </summary>
        public static bool IsValidPath(this string path)
        {
            if (!IsLegalPath(path) || !IsPathRooted(path))
                return false;

            var root = GetPathRoot(path);
            return path.Substring(root.Length).Split(Separators, StringSplitOptions.RemoveEmptyEntries).All(IsValidFilename);
        }

        public static bool IsValidFilename(string name)
            => !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(InvalidFileNameChars) < 0;

        /// <summary>
        /// The name with each character a file name may not hold replaced by '_'.
        /// </summary>
        public static string FixPathFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;

            return new string(name.Select(c => InvalidFileNameChars.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// Longer than the 259 characters of Windows' MAX_PATH.
        /// </summary>
        public static bool IsLongPath(string path) => path != null && path.Length >= 260;

        public static bool IsFileNameEquals(string path1, string path2)
            => string.Equals(GetFileName(path1), GetFileName(path2), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// True when <paramref name="path"/> is <paramref name="ancestor"/> itself or lies inside it.
        /// </summary>
        public static bool IsPathAncestorOf(string path, string ancestor)
        {
            if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(ancestor))
                return false;

            var child = path.TrimEnd(Separators);
            var parent = ancestor.TrimEnd(Separators);
            return child.Equals(parent, StringComparison.OrdinalIgnoreCase)
                   || (child.Length > parent.Length && IsSeparator(child[parent.Length])
                       && child.StartsWith(parent, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The folder with one separator at its end.
        /// </summary>
        public static string NormalizeDir(this string directory)
            => string.IsNullOrEmpty(directory) ? string.Empty : directory.TrimEnd(Separators) + SeparatorOf(directory);

        public static string RemoveLastSeparator(string path)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;

            var root = GetPathRoot(path);
            var trimmed = path.TrimEnd(Separators);
            return trimmed.Length < root.Length ? root : trimmed;
        }

        /// <summary>
        /// The file's path from <paramref name="directory"/>, with "..\" steps when it lies outside.
        /// </summary>
        public static string ConvertPathToRelativeTo(string directory, string file)
        {
            if (!IsPathRooted(directory) || !IsPathRooted(file))
                return file;

            var baseParts = directory.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            var fileParts = file.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            int common = 0;
            while (common < baseParts.Length && common < fileParts.Length
                   && baseParts[common].Equals(fileParts[common], StringComparison.OrdinalIgnoreCase))
                common++;

            if (common == 0)
                return file;

            var steps = Enumerable.Repeat("..", baseParts.Length - common).Concat(fileParts.Skip(common));
            return string.Join(SeparatorOf(file).ToString(), steps);
        }

        public static string ConvertRelativeToAbsolute(string directory, string file)
        {
            if (string.IsNullOrEmpty(file) || IsPathRooted(file) || string.IsNullOrEmpty(directory))
                return file;

            var parts = new List<string>(directory.TrimEnd(Separators).Split(Separators));
            foreach (var part in file.Split(Separators, StringSplitOptions.RemoveEmptyEntries))
            {
                if (part == "..")
                {
                    if (parts.Count > 1) parts.RemoveAt(parts.Count - 1);
                }
                else if (part != ".")
                {
                    parts.Add(part);
                }
            }

            return string.Join(SeparatorOf(directory).ToString(), parts);
        }

        /// <summary>
        /// The path itself when no file stands there, else "name (2).ext", "name (3).ext", … .
        /// </summary>
        public static string GetUniqueFileName(string path)
        {
            if (!File.Exists(path) && !Directory.Exists(path))
                return path;

            var directory = GetDirectoryName(path);
            var name = GetFileNameWithoutExtension(path);
            var extension = GetExtension(path);
            for (int i = 2; ; i++)
            {
                var candidate = Combine(directory, $"{name} ({i}){extension}");
                if (!File.Exists(candidate) && !Directory.Exists(candidate))
                    return candidate;
            }
        }

        private static bool IsSeparator(char c) => c == '\\' || c == '/';

        /// <summary>
        /// The separator the path already uses, else this system's.
        /// </summary>
        private static char SeparatorOf(string path)
            => path.IndexOf('\\') >= 0 ? '\\' : path.IndexOf('/') >= 0 ? '/' : Path.DirectorySeparatorChar;
    }
}
