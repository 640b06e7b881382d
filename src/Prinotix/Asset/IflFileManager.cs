/*
 * Reads .ifl list files line by line, locates each listed frame file on disk, can search extra
 * directories for missing ones, and rewrites the list with the resolved paths, copying found files
 * beside the list when asked. ProcessIflFiles sets the order: ExtractIflData parses lines into IFL
 * entries, CheckFileExistence sets FullPath and Exist, the search step fills in entries still
 * missing, and UpdateIflFileIfNeeded writes back. The same IFL objects pass through every step and
 * are changed in place. GetFrameFiles is a separate reader that returns frame paths without
 * writing anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Classes.Extensions;

namespace Prinotix.Asset
{
    public static class IflFileManager
    {
        /// <summary>
        /// Removes a trailing run of digit groups, each optionally followed by underscores, dashes
        /// or spaces. For example, "walk_0012" becomes "walk_", and "walk 01 02" becomes "walk".
        /// </summary>
        private static readonly Regex IflMultiFrameRegex = new Regex(@"[\s]*(\d+[_\-\s]*)+$", RegexOptions.Compiled);
        /// <summary>
        /// Matches the last digit run at the end of a line, plus any whitespace after it. In
        /// "walk_0012.tga 7" it matches "7". A path with no extension that ends in digits, such as
        /// "walk_0012", also has its digits taken as the frame.
        /// </summary>
        private static readonly Regex FrameRegex = new Regex(@"(\d+)\s*$", RegexOptions.Compiled);

        /// <summary>
        /// The dictionary keys are ignored. Each OldPath is parsed and resolved, and the rewrite
        /// reads and writes NewPath by line index, so that file must have the same line layout as
        /// the old one.
        /// </summary>
        public static void ProcessIflFiles(IDictionary<int, NameMapping> iflFiles, bool copy)
        {
            foreach (var ifl in iflFiles)
            {
                var iflData = ExtractIflData(ifl.Value.OldPath);
                CheckFileExistence(iflData, ifl.Value.OldPath);
                UpdateIflFileIfNeeded(iflData, ifl.Value.NewPath, copy);
            }
        }

        /// <summary>
        /// Same as the overload above, but it adds the directory search between the existence
        /// check. The search only touches entries that are still not found.
        /// </summary>
        public static void ProcessIflFiles(IDictionary<int, NameMapping> iflFiles, List<string> searchDirectories, bool searchInSubDirs, bool copy)
        {
            foreach (var ifl in iflFiles)
            {
                var iflData = ExtractIflData(ifl.Value.OldPath);
                CheckFileExistence(iflData, ifl.Value.OldPath);
                UpdateIflDataWithSearch(iflData, searchDirectories, searchInSubDirs);
                UpdateIflFileIfNeeded(iflData, ifl.Value.NewPath, copy);
            }
        }

        /// <summary>
        /// Returns one path per non-blank, non-';' line, with the trailing frame number removed.
        /// Each path is the first candidate that exists, or the name as written if none exists.
        /// Null or whitespace input gives an empty list.
        /// </summary>
        public static List<string> GetFrameFiles(string iflFile)
        {
            // Candidates are tried in order: the name as written, then the name joined to the list
            // file's directory, then only its file-name part in that directory.
            string ResolveFramePath(string frameName, string frameDirectory)
            {
                if (FileEx.Exists(frameName))
                {
                    return frameName;
                }

                try
                {
                    var combinedPath = Path.Combine(frameDirectory, frameName);
                    if (FileEx.Exists(combinedPath))
                    {
                        return combinedPath;
                    }

                    var fileNamePath = Path.Combine(frameDirectory, AssetPath.GetFileName(frameName));
                    if (FileEx.Exists(fileNamePath))
                    {
                        return fileNamePath;
                    }
                }
                catch (ArgumentException)
                {
                    // Invalid path characters: keep the frame name as written
                }

                return frameName;
            }

            if (string.IsNullOrWhiteSpace(iflFile))
            {
                return new List<string>();
            }

            // GetDirectoryName returns null for a root path; using empty then makes Combine return
            // the frame name unchanged.
            var directory = Path.GetDirectoryName(iflFile) ?? string.Empty;
            var frames = new List<string>();

            foreach (var rawLine in File.ReadAllLines(iflFile))
            {
                var line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(";"))
                {
                    continue;
                }

                // For example, "bricks.tga 4" becomes "bricks.tga". A line that is only a number
                // becomes empty and is skipped.
                var frameName = FrameRegex.Replace(line, string.Empty).Trim();
                if (string.IsNullOrWhiteSpace(frameName))
                {
                    continue;
                }

                frames.Add(ResolveFramePath(frameName, directory));
            }

            return frames;
        }

        /// <summary>
        /// Produces one IFL per usable line and keeps its index, so the line can be replaced later.
        /// Blank lines, lines starting with ';', and lines whose name is only digits and delimiters
        /// are skipped.
        /// </summary>
        public static List<IFL> ExtractIflData(string iflFile)
        {
            // Keeps the extension and strips the frame-number run from the base name. For example,
            // "walk_0012.tga" becomes "walk_.tga", and "0012.tga" gives empty.
            string RemoveNumbersAndDelimitersFromEnd(string fileName)
            {
                var name = Path.GetFileName(fileName);
                var extension = Path.GetExtension(name);
                var nameWithoutExtension = Path.GetFileNameWithoutExtension(name);
                var result = IflMultiFrameRegex.Replace(nameWithoutExtension, string.Empty);

                if (string.IsNullOrWhiteSpace(result))
                {
                    return string.Empty;
                }

                return result + extension;
            }

            var iflDataLis = new List<IFL>();
            var lines = File.ReadAllLines(iflFile);
            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                if (string.IsNullOrWhiteSpace(line) || line.Trim().StartsWith(";"))
                {
                    continue;
                }

                var path = line.Trim();
                var frame = string.Empty;

                var match = FrameRegex.Match(path);
                // Groups[0] is the whole match. Because path was already trimmed, it holds only
                // the digits, e.g. "C:\maps\walk_0012.tga 7" gives frame "7" and path
                // "C:\maps\walk_0012.tga".
                if (match.Success && match.Groups.Count > 0)
                {
                    frame = match.Groups[0].Value;
                    path = FrameRegex.Replace(path, string.Empty).Trim();
                }

                var seachFilename = RemoveNumbersAndDelimitersFromEnd(path);
                if (string.IsNullOrWhiteSpace(seachFilename))
                {
                    continue;
                }

                var directory = Path.GetDirectoryName(path);
                path = AssetPath.GetFileName(path);
                var extension = AssetPath.GetExtension(path);

                // If stripping changed nothing, the exact file name is the search pattern.
                // Otherwise "walk_.tga" becomes "walk_*.tga", so any numbered frame of that
                // sequence matches.
                if (seachFilename.EqualsIgnoreCase(path))
                {
                    seachFilename = path;
                }
                else
                {
                    seachFilename = AssetPath.GetFileNameWithoutExtension(seachFilename) + "*" + extension;
                }

                // FullPath and Path start out equal. CheckFileExistence may replace FullPath,
                // while Path keeps the written form until a search or copy changes it.
                var iflData = new IFL
                {
                    LineIndex = i,
                    FullPath = Path.Combine(directory, path),
                    Path = Path.Combine(directory, path),
                    Frame = frame,
                    SearchFilename = seachFilename,
                    Extension = extension
                };

                iflDataLis.Add(iflData);
            }

            return iflDataLis;
        }

        /// <summary>
        /// Chooses each entry's FullPath from the existing candidates, then sets Exist from that
        /// choice. Relative paths in the list are tested against the current working directory
        /// first.
        /// </summary>
        private static void CheckFileExistence(IEnumerable<IFL> iflDataList, string iflFilePath)
        {
            var iflDirectory = Path.GetDirectoryName(iflFilePath) ?? string.Empty;

            string DetermineFullPath(IFL ifl)
            {
                if (FileEx.Exists(ifl.FullPath))
                {
                    return ifl.FullPath;
                }

                // Check in the same directory as the IFL file before falling back to the stored input
                var fallbackPath = Path.Combine(iflDirectory, AssetPath.GetFileName(ifl.FullPath));
                if (FileEx.Exists(fallbackPath))
                {
                    return fallbackPath;
                }

                // When nothing exists, an entry written without a directory takes the path beside
                // the list file, and an entry written with a directory keeps its path as written.
                fallbackPath = string.IsNullOrWhiteSpace(AssetPath.GetDirectoryName(ifl.FullPath)) ? fallbackPath : ifl.FullPath ;

                return fallbackPath;
            }

            foreach (var ifl in iflDataList)
            {
                ifl.FullPath = DetermineFullPath(ifl);
                ifl.Exist = FileEx.Exists(ifl.FullPath);
            }
        }

        /// <summary>
        /// For every search directory, each distinct search pattern of the still-missing entries is
        /// looked up once. Every found file is then given to the missing entries with the same file
        /// name.
        /// </summary>
        private static void UpdateIflDataWithSearch(IEnumerable<IFL> iflDataList, List<string> searchDirectories, bool searchInSubDirs)
        {
            void UpdateIflDataPaths(string[] dependFiles)
            {
                foreach (var dependeFile in dependFiles)
                {
                    var filename = AssetPath.GetFileName(dependeFile);
                    // Entries are matched by exact file name, ignoring case, not by the wildcard.
                    // A hit such as walk_0013.tga fills only an entry that named walk_0013.tga.
                    var linkedIflData = iflDataList.Where(iflData => !iflData.Exist && iflData.Filename.EqualsIgnoreCase(filename));
                    foreach (var iflData in linkedIflData)
                    {
                        // Path is also set to the found full path, so the rewritten line holds
                        // that path unless copying later shortens it.
                        iflData.Path = dependeFile;
                        iflData.FullPath = dependeFile;
                        iflData.Exist = true;
                    }
                }
            }

            var searchOption = searchInSubDirs ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            // Dedupes patterns within one directory. Clearing it after each directory lets the
            // same pattern be searched again in the next one.
            var hash = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var directory in searchDirectories)
            {
                // The query is lazy, so entries found earlier, even in this same pass, are
                // skipped.
                var iflDatas = iflDataList.Where(ifl => !ifl.Exist);
                foreach (var iflData in iflDatas)
                {
                    if (!hash.Add(iflData.SearchFilename))
                    {
                        continue;
                    }
                    var dependFiles = DirectoryEx.GetFiles(directory, iflData.SearchFilename, searchOption, false);
                    UpdateIflDataPaths(dependFiles);
                }

                hash.Clear();
            }
        }

        /// <summary>
        /// Does nothing unless at least one entry exists. Otherwise it rewrites every parsed line,
        /// found or not, from its Path and Frame.
        /// </summary>
        private static void UpdateIflFileIfNeeded(IEnumerable<IFL> iflDataList, string iflFilePath, bool copy)
        {
            var exists = iflDataList.Any(ifl => ifl.Exist);
            if (!exists)
            {
                return;
            }

            var iflNewDirectory = AssetPath.GetDirectoryName(iflFilePath);

            // The lines are read from the target list itself and replaced by the LineIndex values
            // taken from the source list.
            var text = File.ReadAllLines(iflFilePath);
            
            foreach (var ifl in iflDataList)
            {
                // A found file is copied into the list's own directory, and its line becomes the
                // bare file name, which then resolves beside the list.
                if (copy && ifl.Exist)
                {
                    var filename = AssetPath.GetFileName(ifl.Path);
                    var newFullName = Path.Combine(iflNewDirectory, filename);
                    FileEx.Copy(ifl.FullPath, newFullName, false);
                    ifl.Path = filename;
                }

                // For example, Path "walk_0012.tga" with Frame "7" gives "walk_0012.tga 7"; with
                // an empty frame only the path is written.
                var newline = string.IsNullOrWhiteSpace(ifl.Frame) ? ifl.Path : ifl.Path + " " + ifl.Frame;
                text[ifl.LineIndex] = newline;
            }

            File.WriteAllLines(iflFilePath, text);
        }
    }
}
