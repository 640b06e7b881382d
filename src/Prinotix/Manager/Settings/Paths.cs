/*
 * Turns folder mask strings used for archive extraction into concrete paths. GetArchiveExtractPath
 * finds the archive that an inner path belongs to and passes it to GetFullPath. GetFullPath
 * replaces one folder token (<FilePath>, <Temp> or a DirectoryID name in angle brackets), then
 * <FileName>, and normalizes rooted results. IsTempPath reuses GetFullPath to test a mask against
 * the system temp folder.
 */
using Prinotix.Classes.Extensions;
using Prinotix.IO;
using Prinotix.IO.Shell;
using static ManagedServices.PathSDK;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Prinotix.Manager.Settings
{
    public static class Paths
    {
        public static string GetArchiveExtractPath(string pathMask, string archiveOrInnerPath)
        {
            // When GetArchiveFilePath returns null, the input itself is treated as the archive
            // path.
            var archivePath = ArchiveHelper.GetArchiveFilePath(archiveOrInnerPath) ?? archiveOrInnerPath;

            return GetFullPath(pathMask, ArchiveHelper.NormalizePath(archivePath));
        }

        public static string GetFullPath(string pathMask, string parentFile)
        {
            var fullPathMask = string.Empty;
            // Token names come from DirectoryID; only the first one found, in enum order, is
            // replaced.
            var dirNames = Enum.GetNames(typeof(DirectoryID));

            // Only one folder token is expanded, checked in this order: <FilePath>, <Temp>, then
            // DirectoryID names. Replacement ignores case and covers every occurrence. Example:
            // <FilePath>\<FileName> with D:\in\pack.zip yields D:\in\pack.
            if (pathMask.Contains("<FilePath>", true))
            {
                var fileDir = AssetPath.GetDirectoryName(parentFile);
                fullPathMask = Regex.Replace(pathMask, Regex.Escape("<FilePath>"), fileDir, RegexOptions.IgnoreCase);
            }
            else if (pathMask.Contains("<Temp>", true))
            {
                var tmpDir = Path.Combine(Path.GetTempPath(), "Prinotix", "Archives");
                fullPathMask = Regex.Replace(pathMask, Regex.Escape("<Temp>"), tmpDir, RegexOptions.IgnoreCase);
            }
            else if (dirNames.Any(dir => pathMask.Contains($"<{dir}>", true)))
            {
                var dir = dirNames.First(dirNm => pathMask.Contains($"<{dirNm}>", true));
                var dirEnum = (DirectoryID)Enum.Parse(typeof(DirectoryID), dir, true);
                var dirPath = GetDirectoryPath(dirEnum);
                fullPathMask = Regex.Replace(pathMask, Regex.Escape($"<{dir}>"), dirPath, RegexOptions.IgnoreCase);
            }

            // FileName is applied on top of any folder token already expanded. For example,
            // "<Temp>\<FileName>" with "x.zip" gives "...\Prinotix\Archives\x".
            if (pathMask.Contains("<FileName>", true))
            {
                if (!string.IsNullOrWhiteSpace(fullPathMask))
                {
                    pathMask = fullPathMask;
                }

                var fileNm = Path.GetFileNameWithoutExtension(parentFile);
                fullPathMask = Regex.Replace(pathMask, Regex.Escape("<FileName>"), fileNm, RegexOptions.IgnoreCase);
            }

            // A mask with no tokens is returned unchanged apart from the normalization below.
            if (string.IsNullOrWhiteSpace(fullPathMask))
            {
                fullPathMask = pathMask;
            }

            // When the mask expanded to a rooted path, normalize it to a full path.
            if (!string.IsNullOrWhiteSpace(fullPathMask) && AssetPath.IsPathRooted(fullPathMask))
            {
                try
                {
                    fullPathMask = AssetPath.GetFullPath(fullPathMask);
                }
                catch (Exception)
                {
                    // leave as-is if GetFullPath rejects the mask (e.g. illegal filename chars)
                }
            }
            return fullPathMask;
        }

        public static bool IsTempPath(string path)
        {
            // Expands the mask with no parent file and compares the result with the system temp
            // folder through AssetPath.IsPathAncestorOf.
            return AssetPath.IsPathAncestorOf(GetFullPath(path, string.Empty), Path.GetTempPath());
        }
    }
}
