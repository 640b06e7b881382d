using System;
using System.Collections.Generic;
using System.IO;

namespace Prinotix.IO
{
    /// <summary>
    /// An index of the files under folders by their names, so that a file a scene names elsewhere can be found
    /// in the scene's folder or below it.
    /// </summary>
    public sealed class FileCache
    {
        private readonly Dictionary<string, Dictionary<string, string>> _folders =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public static FileCache Instance { get; } = new FileCache();

        /// <summary>Indexes the folder's files (and those of its subfolders); an indexed folder is read again only with <paramref name="checkForUpdates"/>.</summary>
        public void AddDirectory(string folder, bool ignoreSubFolders = false, bool checkForUpdates = true)
        {
            if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder)) return;
            lock (_folders)
            {
                if (!checkForUpdates && _folders.ContainsKey(folder)) return;
                var files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    foreach (var file in Directory.EnumerateFiles(folder, "*", ignoreSubFolders ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories))
                    {
                        var name = Path.GetFileName(file);
                        if (!files.ContainsKey(name)) files[name] = file;
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                }
                _folders[folder] = files;
            }
        }

        /// <summary>The path of a file of that name in the indexed folder; the given path where there is none.</summary>
        public string GetFullPath(string file, string folder)
        {
            lock (_folders)
            {
                return !string.IsNullOrEmpty(file) && !string.IsNullOrEmpty(folder) && _folders.TryGetValue(folder, out var files)
                       && files.TryGetValue(Path.GetFileName(file), out var found)
                    ? found
                    : file;
            }
        }
    }
}
