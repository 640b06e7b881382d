using System.IO;

namespace Prinotix.IO
{
    /// <summary>
    /// File operations that take paths past Windows' MAX_PATH by handing them on with the long-path
    /// prefix.
    /// </summary>
    public static class AssetFile
    {
        public static bool Exists(string path) => AssetPath.IsLegalPath(path) && File.Exists(LongPath(path));

        public static void Delete(string path) => File.Delete(LongPath(path));

        public static void Copy(string source, string target, bool overwrite = false)
            => File.Copy(LongPath(source), LongPath(target), overwrite);

        public static void Move(string source, string target) => File.Move(LongPath(source), LongPath(target));

        public static long GetFileSize(string path) => Exists(path) ? new FileInfo(LongPath(path)).Length : 0;

        /// <summary>
        /// The file opened for reading; other processes may still read and write it.
        /// </summary>
        public static FileStream GetFileStream(string path)
            => new FileStream(LongPath(path), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);

        internal static string LongPath(string path) => AssetPath.IsLongPath(path) ? NativeMethods.GetWin32LongPath(path) : path;
    }

    /// <summary>
    /// Folder operations, long-path aware like <see cref="AssetFile"/>.
    /// </summary>
    public static class AssetDirectory
    {
        public static bool Exists(string path) => AssetPath.IsLegalPath(path) && Directory.Exists(AssetFile.LongPath(path));

        public static DirectoryInfo CreateDirectory(string path) => Directory.CreateDirectory(AssetFile.LongPath(path));

        public static void Delete(string path, bool recursive) => Directory.Delete(AssetFile.LongPath(path), recursive);

        public static string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
            => Directory.GetFiles(AssetFile.LongPath(path), searchPattern, searchOption);

        /// <summary>
        /// The folders without those that lie inside another of them, each once.
        /// </summary>
        public static string[] GetOptimizedDirs(System.Collections.Generic.IEnumerable<string> directories)
        {
            var result = new System.Collections.Generic.List<string>();
            foreach (var directory in System.Linq.Enumerable.OrderBy(directories, dir => dir?.Length ?? 0))
            {
                if (AssetPath.IsLegalPath(directory) && !result.Exists(root => AssetPath.IsPathAncestorOf(directory, root)))
                    result.Add(directory);
            }

            return result.ToArray();
        }
    }
}
