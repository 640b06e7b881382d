/*
 * Holds an export target path, an identity object and the files to export, with the first file
 * exposed on its own.
 */
using System.Collections.Generic;

namespace Prinotix.MaxOps
{
    public class ExportEventArgs : System.EventArgs
    {
        public ExportEventArgs(string targetPath, List<string> files, object exportIdentity)
        {
            // Leaves File null when the list is empty.
            if (files.Count > 0)
            {
                File = files[0];
            }
            TargetPath = targetPath;
            ExportIdentity = exportIdentity;
            Files = files.ToArray();
        }
        public string TargetPath { get; }
        public object ExportIdentity { get; }
        public string File { get; }
        public string[] Files { get; }
    }
}
