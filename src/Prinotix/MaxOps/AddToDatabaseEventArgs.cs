/*
 * Describes files to add to a database under one asset category, grouped by parent file, with
 * collections and flags a handler fills in to report back.
 */
using Prinotix.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinotix.MaxOps
{
    public class AddToDatabaseEventArgs : EventArgs
    {
        public AddToDatabaseEventArgs(string parentFile, IEnumerable<string> files, AssetCategory type, bool silentMode = false)
        {
            // Runs after the property initializer has made the dictionary; the files enumeration
            // is copied into a list under the parent key.
            BatchData.Add(parentFile, files.ToList());
            Type = type;
            SilentMode = silentMode;
        }
        public AddToDatabaseEventArgs(Dictionary<string, List<string>> batchData, AssetCategory type, bool silentMode = false)
        {
            // Keeps the caller's dictionary itself instead of the default one, so changes are
            // shared.
            BatchData = batchData;
            Type = type;
            SilentMode = silentMode;
        }
        public Dictionary<string, List<string>> BatchData { get; } = new Dictionary<string, List<string>>();
        public HashSet<string> ReplaceGalleryFolders { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, int> WrittenFiles { get; } = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> NewFirstPreviewFiles { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public AssetCategory Type { get; }
        public bool SilentMode { get; }
        public bool InsertAtFirst { get; set; }
        public bool Handled { get; set; } = false;
        public Exception Error { get; set; }
    }
}
