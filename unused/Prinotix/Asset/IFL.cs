/*
 * Parses list files whose non-blank lines each name a frame image, optionally followed by a
 * number, with lines starting with ';' treated as comments, then locates the named files and
 * rewrites those lines. ProcessIflFiles passes each list through ExtractIflData, which builds one
 * IFL record per usable line. CheckFileExistence then resolves each record against its recorded
 * path and the list's directory. Optionally, UpdateIflDataWithSearch looks for records still
 * missing, and UpdateIflFileIfNeeded writes the records back. The records are mutated in place
 * between these steps, and LineIndex ties each record to its source line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using Prinotix.Classes.Extensions;
using Prinotix.IO;
using Prinotix.IO.Shell;

namespace Prinotix.Asset
{
    /// <summary>
    /// One parsed line of a list file: Path is the text written back to the line, FullPath is where
    /// the file was actually found or last looked for, and Exist tells whether FullPath is an
    /// existing file.
    /// </summary>
    public class IFL
    {
        public string Path;
        public string FullPath;
        public string Extension;
        public string SearchFilename;
        public string Frame;
        public int LineIndex;
        public bool Exist;

        public string Filename
        {
            get
            {
                // Returns empty instead of failing when FullPath is blank, so name comparisons
                // during the search step still work.
                if (string.IsNullOrWhiteSpace(this.FullPath))
                    return string.Empty;
                return AssetPath.GetFileName(this.FullPath);
            }
        }

        /// <summary>
        /// Joins path and frame with no separator, unlike the write-back in UpdateIflFileIfNeeded,
        /// which puts a space between them.
        /// </summary>
        public override string ToString() => (this.FullPath ?? this.Path) + this.Frame;
    }

    public static class IflFileManager
    {
        /// <summary>
        /// Strips a trailing run of digit groups, each optionally followed by '_', '-' or
        /// whitespace; for example "wall_01_02" becomes "wall_".
        /// </summary>
        private static readonly Regex IflMultiFrameRegex = new Regex("[\\s]*(\\d+[_\\-\\s]*)+$", RegexOptions.Compiled);
        /// <summary>
        /// Matches the trailing number of a line; on "tex01.tga 12" it captures "12", but on a name
        /// with no extension, such as "tex01", it captures "01".
        /// </summary>
        private static readonly Regex FrameRegex = new Regex("(\\d+)\\s*$", RegexOptions.Compiled);

        /// <summary>
        /// NewPath is read and then overwritten by line index, so it must already hold the same
        /// lines as OldPath, or the indices point at the wrong lines.
        /// </summary>
        public static void ProcessIflFiles(
          IDictionary<int, NameMapping> iflFiles,
          bool copy)
        {
            foreach (KeyValuePair<int, NameMapping> iflFile in (IEnumerable<KeyValuePair<int, NameMapping>>)iflFiles)
            {
                List<IFL> iflDataList = IflFileManager.ExtractIflData(iflFile.Value.OldPath);
                IflFileManager.CheckFileExistence(iflDataList, iflFile.Value.OldPath);
                IflFileManager.UpdateIflFileIfNeeded(iflDataList, iflFile.Value.NewPath, copy);
            }
        }

        /// <summary>
        /// The search runs after the existence check, so only records that are still missing are
        /// looked up in the search directories.
        /// </summary>
        public static void ProcessIflFiles(
          IDictionary<int, NameMapping> iflFiles,
          List<string> searchDirectories,
          bool searchInSubDirs,
          bool copy)
        {
            foreach (KeyValuePair<int, NameMapping> iflFile in (IEnumerable<KeyValuePair<int, NameMapping>>)iflFiles)
            {
                List<IFL> iflDataList = IflFileManager.ExtractIflData(iflFile.Value.OldPath);
                IflFileManager.CheckFileExistence(iflDataList, iflFile.Value.OldPath);
                IflFileManager.UpdateIflDataWithSearch(iflDataList, searchDirectories, searchInSubDirs);
                IflFileManager.UpdateIflFileIfNeeded(iflDataList, iflFile.Value.NewPath, copy);
            }
        }

        /// <summary>
        /// Returns resolved frame paths without building IFL records; any name that cannot be found
        /// is returned as written.
        /// </summary>
        public static List<string> GetFrameFiles(string iflFile)
        {
            string ResolveFramePath(string frameName, string directory)
            {
                // The name is tried as given, then joined to the list's directory, then with only
                // its file-name part in that directory. An ArgumentException from an invalid path
                // leaves the name unchanged.
                if (FileEx.Exists(frameName))
                    return frameName;
                try
                {
                    string path2 = Path.Combine(directory, frameName);
                    if (FileEx.Exists(path2))
                        return path2;
                    string path3 = Path.Combine(directory, AssetPath.GetFileName(frameName));
                    if (FileEx.Exists(path3))
                        return path3;
                }
                catch (ArgumentException)
                {
                }
                return frameName;
            }

            if (string.IsNullOrWhiteSpace(iflFile))
                return new List<string>();
            string directoryName = Path.GetDirectoryName(iflFile) ?? string.Empty;
            List<string> frameFiles = new List<string>();
            foreach (string readAllLine in File.ReadAllLines(iflFile))
            {
                string str = readAllLine.Trim();
                if (str.Length != 0 && !str.StartsWith(";"))
                {
                    // A line that is only a number becomes empty here and is skipped.
                    string fileName = IflFileManager.FrameRegex.Replace(str, string.Empty).Trim();
                    if (!string.IsNullOrWhiteSpace(fileName))
                        frameFiles.Add(ResolveFramePath(fileName, directoryName));
                }
            }
            return frameFiles;
        }

        public static List<IFL> ExtractIflData(string iflFile)
        {
            // For example, "tex_01.tga" becomes "tex_.tga", and "0001.tga" becomes empty, so the
            // caller drops that line.
            string RemoveNumbersAndDelimitersFromEnd(string fileName)
            {
                string str1 = Path.GetFileName(fileName);
                string str2 = Path.GetExtension(str1);
                string input = Path.GetFileNameWithoutExtension(str1);
                string str3 = IflFileManager.IflMultiFrameRegex.Replace(input, string.Empty);
                if (string.IsNullOrWhiteSpace(str3))
                    return string.Empty;
                return str3 + str2;
            }

            List<IFL> iflDataList = new List<IFL>();
            string[] strArray = File.ReadAllLines(iflFile);
            for (int lineIndex = 0; lineIndex < strArray.Length; ++lineIndex)
            {
                string str1 = strArray[lineIndex];
                if (!string.IsNullOrWhiteSpace(str1) && !str1.Trim().StartsWith(";"))
                {
                    string str2 = str1.Trim();
                    string str3 = string.Empty;
                    Match match = IflFileManager.FrameRegex.Match(str2);
                    if (match.Success && match.Groups.Count > 0)
                    {
                        // The line is already trimmed, so the whole match equals the captured
                        // digits.
                        str3 = match.Groups[0].Value;
                        str2 = IflFileManager.FrameRegex.Replace(str2, string.Empty).Trim();
                    }
                    string SearchFilename = RemoveNumbersAndDelimitersFromEnd(str2);
                    if (!string.IsNullOrWhiteSpace(SearchFilename))
                    {
                        string directoryName = Path.GetDirectoryName(str2);
                        str2 = AssetPath.GetFileName(str2);
                        string extension = AssetPath.GetExtension(str2);
                        // If stripping changed nothing, the exact name is searched. Otherwise the
                        // digits become a wildcard, so "tex_01.tga" gives the pattern "tex_*.tga".
                        if (SearchFilename.EqualsIgnoreCase(str2))
                        {
                            SearchFilename = str2;
                        }
                        else
                        {
                            string withoutExtension = AssetPath.GetFileNameWithoutExtension(SearchFilename);
                            SearchFilename = withoutExtension + "*" + extension;
                        }
                        // Path and FullPath both start as the line's text without its frame
                        // number.
                        string path = Path.Combine(directoryName, str2);
                        IFL iflData = new IFL()
                        {
                            LineIndex = lineIndex,
                            FullPath = path,
                            Path = path,
                            Frame = str3,
                            SearchFilename = SearchFilename,
                            Extension = extension
                        };
                        iflDataList.Add(iflData);
                    }
                }
            }
            return iflDataList;
        }

        private static void CheckFileExistence(IEnumerable<IFL> iflDataList, string iflFilePath)
        {
            string iflDirectory = Path.GetDirectoryName(iflFilePath) ?? string.Empty;

            // Keeps the recorded path if that file exists, otherwise uses the bare file name in
            // the list's directory if that exists. If neither exists, it keeps the
            // directory-joined name only for entries that had no directory of their own, and keeps
            // the recorded path for the rest.
            string DetermineFullPath(IFL ifl)
            {
                if (FileEx.Exists(ifl.FullPath))
                    return ifl.FullPath;
                string path2 = Path.Combine(iflDirectory, AssetPath.GetFileName(ifl.FullPath));
                if (FileEx.Exists(path2))
                    return path2;
                string directoryName = AssetPath.GetDirectoryName(ifl.FullPath);
                path2 = string.IsNullOrWhiteSpace(directoryName) ? path2 : ifl.FullPath;
                return path2;
            }

            foreach (IFL iflData in iflDataList)
            {
                iflData.FullPath = DetermineFullPath(iflData);
                // Only FullPath changes here, so a record found this way keeps its original Path
                // text when the line is written back.
                iflData.Exist = FileEx.Exists(iflData.FullPath);
            }
        }

        private static void UpdateIflDataWithSearch(
          IEnumerable<IFL> iflDataList,
          List<string> searchDirectories,
          bool searchInSubDirs)
        {
            // Matches found files to missing records by exact file name, not by the wildcard. A
            // hit "tex_02.tga" from the pattern "tex_*.tga" therefore fixes only records named
            // "tex_02.tga", and stores the full found path in both Path and FullPath.
            void UpdateIflDataPaths(string[] dependFiles)
            {
                foreach (string dependFile in dependFiles)
                {
                    string filename = AssetPath.GetFileName(dependFile);
                    foreach (IFL iflData in iflDataList.Where<IFL>((Func<IFL, bool>)(iflData => !iflData.Exist && iflData.Filename.EqualsIgnoreCase(filename))))
                    {
                        iflData.Path = dependFile;
                        iflData.FullPath = dependFile;
                        iflData.Exist = true;
                    }
                }
            }

            SearchOption searchOption = searchInSubDirs ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            // Each search pattern is queried at most once per directory. The set is cleared after
            // each directory so the next directory gets its own queries.
            HashSet<string> stringSet = new HashSet<string>((IEqualityComparer<string>)StringComparer.OrdinalIgnoreCase);
            foreach (string searchDirectory in searchDirectories)
            {
                // The filter is re-evaluated lazily, so records marked found earlier in this pass
                // or in an earlier directory are skipped.
                foreach (IFL iflData in iflDataList.Where(ifl => !ifl.Exist))
                {
                    if (stringSet.Add(iflData.SearchFilename))
                    {
                        string[] files = DirectoryEx.GetFiles(searchDirectory, iflData.SearchFilename, searchOption, false);
                        UpdateIflDataPaths(files);
                    }
                }
                stringSet.Clear();
            }
        }

        private static void UpdateIflFileIfNeeded(
          IEnumerable<IFL> iflDataList,
          string iflFilePath,
          bool copy)
        {
            // If no record was resolved, the list file is left untouched.
            if (!iflDataList.Any<IFL>(ifl => ifl.Exist))
                return;
            string directoryName = AssetPath.GetDirectoryName(iflFilePath);
            string[] strArray = File.ReadAllLines(iflFilePath);
            foreach (IFL iflData in iflDataList)
            {
                // When copying, each found file is placed beside the list file and its line is
                // reduced to the bare file name.
                if (copy && iflData.Exist)
                {
                    string fileName = AssetPath.GetFileName(iflData.Path);
                    string destFileName = System.IO.Path.Combine(directoryName, fileName);
                    FileEx.Copy(iflData.FullPath, destFileName, false);
                    iflData.Path = fileName;
                }
                // Every record's line is rewritten, including unresolved ones, with the frame
                // appended after one space. Blank, comment and dropped lines keep their text
                // because only LineIndex slots change.
                strArray[iflData.LineIndex] = string.IsNullOrWhiteSpace(iflData.Frame) ? iflData.Path : iflData.Path + " " + iflData.Frame;
            }
            File.WriteAllLines(iflFilePath, strArray);
        }
    }
}
