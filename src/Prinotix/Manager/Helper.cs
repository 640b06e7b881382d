using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.WindowsAPICodePack.Shell;
using Prinotix.Configuration;
using Prinotix.IO.Shell;

namespace Prinotix.Manager
{
    /// <summary>The main window's help with files dragged out of an archive.</summary>
    public static class Helper
    {
        /// <summary>
        /// Extracts what the archive (or its folder) <paramref name="archive"/> holds into a folder of its own under the
        /// temp folder (when <paramref name="temp"/>; beside the archive otherwise) and gives, for each entry path,
        /// the extracted file. False when the archive could not be read or none of the entries came out.
        /// </summary>
        public static bool ExtractFiles(ShellObject archive, List<string> entries, out string[] output, bool temp)
        {
            output = new string[0];
            string archivePath = ArchiveHelper.GetArchiveFilePath(ArchiveHelper.NormalizePath(archive?.ParsingName));
            if (archivePath == null || entries == null)
                return false;

            string name = Path.GetFileNameWithoutExtension(archivePath);
            string target = temp
                ? Path.Combine(Path.GetTempPath(), "Prinotix", "Extract", name)
                : Path.Combine(Path.GetDirectoryName(archivePath) ?? string.Empty, name);
            int count = 0;
            var files = new List<string>();
            var policy = ExtractPolicy.AlwaysOverwrite;
            if (!ArchiveHelper.ExtractFilesFromShell(archive, target, ref count, ref files, ref policy, null))
                return false;

            output = entries.Select(entry => string.IsNullOrWhiteSpace(entry) ? null : ArchiveHelper.FindExtractedFile(entry, target, files)).ToArray();
            return output.Any(file => file != null);
        }
    }
}
